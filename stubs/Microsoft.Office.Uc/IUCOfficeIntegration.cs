// Stand-in for Microsoft.Office.Uc, the COM interop through which Office talks to an instant-messaging
// provider. Only the interface under which the client registers its provider object is named by the
// callers; Office itself is not attached, so none of its members is called here.
namespace Microsoft.Office.Uc;

public interface IUCOfficeIntegration
{
}
