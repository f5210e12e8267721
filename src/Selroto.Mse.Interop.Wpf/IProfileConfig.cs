/*
 * Declares a COM-visible, IUnknown-based profile configuration module that extends
 * IMseGuestModule: it checks, selects, creates and deletes profiles by name, returns them as
 * IProfile, takes a callback, and sets a service document URI and asset storage for handlers.
 */
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), GuidAttribute("CF4A62BB-D065-4c2b-8668-46828EE4215B")]
    public interface IProfileConfig : IMseGuestModule
    {
        bool HasProfile(string name);
        void SetProfile(string profile);
        void SetCallback(IProfileConfigCallback callback);
        /// <summary>
        /// GetProfile looks a profile up by name, whereas GetActiveProfile takes no argument.
        /// </summary>
        IProfile GetProfile(string profile);
        void ConsiderPasswordVerified(string profile);
        void SetShowProfileList(bool show);
	    void SelectProfile  (string name);
	    void CreateProfile  (string name);
	    void DeleteProfile  (string name);
        void Refresh        ();
        void SetHideAllocatedColumn (bool hide);
        IProfile GetActiveProfile ();
	
        string SetMamServiceDocumentUriAndWaitForPublishingPoints(string serviceDocumentUri, int timeout);

        // Returns the total number of Publishing Points Found (docs might contain errors though)
        int SetAssetStorageForHandlers(string hostName, string publishingPointTitle);
    }
}
