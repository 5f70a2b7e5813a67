using System;
using NetSparkleUpdater.Interfaces;

namespace CYTEREN.Domain.Models.Various.Update
{
    /// <summary>
    /// The updater's app cast handler, made for the version of the PBX the client is connected to.
    /// </summary>
    public class UpdateHandler : IAppCastHandler
    {
        public Version ServerVersion { get; }

        public UpdateHandler(Version serverVersion)
        {
            ServerVersion = serverVersion;
        }
    }
}
