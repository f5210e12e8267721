/*
 * Declares a COM-visible, IUnknown-based guest module for a configuration dialog: it holds a
 * handler name, collects candidate collection paths, and answers whether navigating away is
 * allowed.
 */
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("44905AA9-C6CC-4DEF-B872-8438EB9A1CDC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVdcpConfigurationDialog : IMseGuestModule
    {
        string HandlerName { get; set; }
        void AddCandidateOpenedInClient(string collectionPath, bool isForeground);
        void AddPrimeCandidate(string collectionPath);
        void ClearManuallyAddedCandidates();

        bool CanNavigateAway();
    }
}
