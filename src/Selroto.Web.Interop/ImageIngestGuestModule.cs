/*
 * Hosts an image ingestion WPF control as a COM guest module. Configure fetches a server's service
 * document asynchronously. On the dispatcher it takes the asset collection link, turns the
 * accepted image types into file extensions and adds a server entry to the view model. Clear,
 * which the view model's cancel command also triggers, resets the control after confirming unsaved
 * changes and then invokes the COM callback. SetCallbackListener releases the previous COM
 * callback when it is replaced.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Vdf.Controls.Wpf.ImageIngestionControl;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;
using Selroto.Utilities.Wpf;
using System.Windows.Interop;

namespace Selroto.Web.Interop
{
    [Guid("CAAA2FFA-EB62-4977-967D-D5B1E7AA29C6")]
    [ComVisible(true)]
    public class ImageIngestGuestModule : GuestModuleBase, IImageIngestionInterop
    {
        private readonly ImageIngestionControl imageIngestCtrl;
        private readonly ImageIngestionViewModel imageIngestVm;

        private ISimpleCallback iSimpleCallback;

        public ImageIngestGuestModule()
        {
            imageIngestVm = new ImageIngestionViewModel();
            imageIngestCtrl = new ImageIngestionControl(imageIngestVm);

            // The cancel command can always execute and routes to Clear, so the confirmation and
            // callback logic apply to it too.
            imageIngestVm.CancelCommand = new DelegateCommand<object>(_ => Clear(), _ => true);
        }

        public void Configure(string vosName, string uri, string username, string password)
        {
            try
            {
                // Only a malformed URI throws synchronously here; fetch failures arrive later in
                // the error handler of the subscription.
                var service = new SyndicationServiceAsync(new Uri(uri));
                // ObserveOnDispatcher uses the dispatcher of the thread calling Configure, so the
                // view model is updated there. The empty error handler drops fetch failures, and
                // no server is added for them.
                service.GetServiceDocument().ObserveOnDispatcher().Subscribe(serviceDocument =>
                {
                    var assetCollectionLink = OpenSearchParser.GetAssetCollectionLink(serviceDocument);
                    if (assetCollectionLink == null)
                    {
                        return;
                    }

                    var collectionUri = assetCollectionLink.Link;

                    // "image/png" becomes ".png" and "image/jpeg" becomes ".jpeg"; a type without
                    // "image/" is kept unchanged.
                    var fileExtensions = assetCollectionLink.Accepts.Select(t => t.Replace("image/", ".")).ToList();

                    // A server is added only when the collection has a link and accepts at least
                    // one type.
                    if (collectionUri != null && fileExtensions.Count > 0)
                    {
                        imageIngestVm.AddVosConfig(vosName, uri, username, password, collectionUri, fileExtensions);
                    }
                }, ex => { });
            }
            catch (UriFormatException e)
            {
                throw new UriFormatException("Invalid URL specified for Asset Search provider (" + uri + "). Please check Pilot Data Server Search Provider settings", e);
            }
        }

        public void SetCallbackListener(ISimpleCallback callback)
        {
            var previousCallback = iSimpleCallback;
            iSimpleCallback = callback;
            // The old reference is released only after the field has been swapped, and only when
            // it is a COM object.
            if (previousCallback != null && Marshal.IsComObject(previousCallback))
            {
                Marshal.ReleaseComObject(previousCallback);
            }
        }

        public void Clear()
        {
            // With unsaved changes the user must confirm; choosing Cancel leaves the control as it
            // is and skips the callback.
            if (imageIngestVm.IsModified)
            {
                var messageBoxResult = MessageBox.Show("The changes are not saved. Do you want to close?",
                                                       "Warning", MessageBoxButton.OKCancel);

                if (messageBoxResult == MessageBoxResult.OK)
                {
                    imageIngestCtrl.GotoOriginalState();
                    // Dereferences the callback without a null check, so SetCallbackListener must
                    // have been called before Clear runs.
                    iSimpleCallback.Callback();
                }
            }
            else
            {
                imageIngestCtrl.GotoOriginalState();
                iSimpleCallback.Callback();
            }
        }

        public bool HaveVOSServers()
        {
            // Servers are added asynchronously, so this can still be false right after Configure
            // returns.
            return imageIngestVm.VosServers.Count > 0;
        }

        protected override Visual CreateVisual()
        {
            return imageIngestCtrl;
        }
    }
}
