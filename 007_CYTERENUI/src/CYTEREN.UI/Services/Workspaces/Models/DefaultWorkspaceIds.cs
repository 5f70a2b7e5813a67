/*
 * Fixed ids of the built-in workspaces, usable as the string workspaceId that IWorkspaceService
 * takes.
 */
namespace CYTEREN.UI.Services.Workspaces.Models
{
    public static class DefaultWorkspaceIds
    {
        /// <summary>
        /// These are const, so their values are copied into calling assemblies at compile time, and
        /// changing one requires rebuilding those assemblies.
        /// </summary>
        public const string Calls = "4VIYyJFV2Eqfn8sa13JOLw==";
        public const string Chat = "o5kytvr5DUaNAR4WEWByow==";
        public const string Meetings = "E2bcovtO30e7SPvEED9R3g==";
        public const string Contacts = "jRpjcybC/Eqsssq/qhQtoA==";
        public const string Overview = "Kox38PhXM0CvhW/xSbif9Q==";
        public const string Lists = "/fQAfTUhmEmk1qNbjIh3RA==";
        public const string Transcriptions = "HtYuwl/VnUGT/KWoyDnUOA==";
    }
}
