using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Brushes = System.Windows.Media.Brushes;

using Image = System.Drawing.Image;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// A bitmap provider that lets the client provide the method for requesting the PNG.
	/// Basically this provider takes responsibility to remember callbacks and bitmaps and call the 
	/// callback when the bytes for the PNG/bitmap arrives.
	/// On the returning side, the client needs to implement an event handler for the event declared here.
	/// They need to make a CreateBitmapSource first, or call the GetBitmapAsyncShortcutLambda (it does the same).
	/// </summary>
	public class DelegatingIconProvider : IBitmapProvider
	{
		/// <summary>
		/// Keyed by path, it holds the callbacks waiting on one outstanding request. It is static,
		/// so every provider instance shares it, and a response handled by one instance answers
		/// callbacks registered through another.
		/// </summary>
		static readonly Dictionary<string, IList<BitmapReturnedDelegate>> PendingRequests = new Dictionary<string, IList<BitmapReturnedDelegate>>();
		static readonly BitmapImage NoSceneBitmap;
		/// <summary>
		/// Weak references let cached icons be collected once nothing else holds them. A dead entry
		/// is removed on the next lookup of its path.
		/// </summary>
		static readonly Dictionary<string, WeakReference> IconCache = new Dictionary<string, WeakReference>();

		/// <summary>
		/// If loading the placeholder fails, the error is only logged and NoSceneBitmap stays null.
		/// A missing image then reaches the callbacks as null.
		/// </summary>
		static DelegatingIconProvider()
		{
			try {
				var noSceneUri = new Uri("/Selroto.Utilities.Wpf;component/noscene.png", UriKind.Relative);
				NoSceneBitmap = new BitmapImage();
				NoSceneBitmap.BeginInit();
				NoSceneBitmap.StreamSource = Application.GetResourceStream(noSceneUri).Stream;
				NoSceneBitmap.EndInit();
				// Frozen so the one shared placeholder can be used from threads other than the one
				// that created it.
				NoSceneBitmap.Freeze();
			} catch (Exception ex) {
				AppLog.Exception(ex);
			}
		}

		/// <summary>
		/// Provides BitmapImage and remembers callbacks.
		/// Does not actually handle the requests, only gives an interface for doing so.
		/// On responses, UtilsProvider supplies the bytes of the PNG.
		/// </summary>
		/// <param name="requestDelegate"></param>
		public DelegatingIconProvider(Action<string> requestDelegate)
		{
			RequestDelegate = requestDelegate;
		}

		protected Action<string> RequestDelegate { get; set; }

		#region Implementation helpers

		/// <summary>
		/// Generic method called by the delegate, see the CreateDelegate_* methods.
		/// Any parameters that the two alternate delegates have in common, but which the calltree OnResponseFromService has no access to,
		/// must be present in the returning event invocation, which means here.
		/// If called the second time with another callback method for the same resource ID,
		/// we remember or queue both callback methods but only send a single request to the service
		/// </summary>
		/// <param name="scenepath">the scene or image path for which we request PNG data</param>
		/// <param name="callback">method to callback when we return with the PNG data</param>
		/// <param name="forceLoading">
		/// What if the image is already in the cache?
		/// Well, if the caller sets this parameter, we order the data again from the service.
		/// Otherwise (by default) we return early from the request with the cached object.
		/// </param>
		public void GetBitmapAsync(string scenepath, BitmapReturnedDelegate callback, bool forceLoading)
		{
			// The path is reduced before it is used as the cache and pending key. Responses must
			// carry this same reduced path, since HandleResponse uses its key as given.
			scenepath = scenepath.GetPoolObjectPath();
			if (scenepath.Length == 0) return;   // Guard against a path like /MyScene.scn which will return "" as pool object

			ImageSource image = LookInCache(scenepath);
			// With forceLoading the cached image is ignored and the request goes on as if nothing
			// were cached.
			if (image != null && !forceLoading) {
				callback(scenepath, image);
				return;
			}

			// Only the first caller for a path triggers RequestDelegate. Later callers are queued
			// until the response arrives.
			if (RememberRequest(scenepath, callback))
				RequestDelegate(scenepath);
		}

		/// <summary>
		/// Calltree from VoSoViewModel.OnResponse<BitmapResponse>(BitmapResponse t)
		/// Sends the ImageSource to the client who can then set the Source property on a UIElement or other place interested.
		/// </summary>
		/// <param name="resourceId">the service returns this one for PNGs and this does the same to UtilsProvider</param>
		/// <param name="bitmapBytes">service response with the PNG bytes</param>
		public void HandleResponse(string resourceId, byte[] bitmapBytes)
		{
			BitmapSource genericBitmapSource = null;
			// Null or empty bytes leave the source null, which the other overload replaces with
			// the placeholder.
			if (bitmapBytes != null && bitmapBytes.Length != 0) {

				// Cast-to-bitmap could return a Metafile here whichy we would want to handle separately from a Bitmap
				var bitmap = System.Drawing.Image.FromStream(new MemoryStream(bitmapBytes)) as System.Drawing.Bitmap;

				// Data that decodes to something other than a Bitmap, such as a metafile, also
				// ends with the placeholder.
				if (bitmap != null) {
					// Frozen so the source can be cached and handed to callbacks on other threads.
					// The source holds its own copy of the pixels, so the GDI bitmap is deleted.
					IntPtr hBitmap = bitmap.GetHbitmap();
					try {
						genericBitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						genericBitmapSource.Freeze();
					} finally {
						DeleteObject(hBitmap);
					}
				}
			}

			HandleResponse(resourceId, genericBitmapSource);
		}

		public void HandleResponse(string scenepath, ImageSource bitmap)
		{
			if (bitmap == null) {
				AppLog.Warning("Got null image for path: " + scenepath);
				bitmap = NoSceneBitmap;
			}

			// The placeholder is cached too, so a later request for a failed path gets it from the
			// cache unless forceLoading is set. The cache is locked because GetBitmapAsync reads and
			// removes entries on other threads.
			lock (IconCache)
				IconCache[scenepath] = new WeakReference(bitmap);

			lock (PendingRequests)
			{
				IList<BitmapReturnedDelegate> callbackList;
				if (PendingRequests.TryGetValue(scenepath, out callbackList)) {
					// Callbacks run while PendingRequests is locked, so other threads registering
					// requests wait until every callback has returned.
					foreach (BitmapReturnedDelegate callback in callbackList)
						callback(scenepath, bitmap);
					// Removing the entry lets the next request for this path send a new service
					// request.
					PendingRequests.Remove(scenepath);
				} else {
					// A response nobody waited for has still been cached above.
					AppLog.Error("DelegatingIconProvider.HandleResponse: Nobody wants the icon for: " + scenepath);
				}
			}
		}

		private static ImageSource LookInCache(string resourceId)
		{
			ImageSource image = null;
			// Dead references are only cleared here, so an entry stays in the dictionary until its
			// path is looked up again.
			lock (IconCache)
			{
				if (IconCache.ContainsKey(resourceId))
				{
					if (IconCache[resourceId].IsAlive)
					{
						image = IconCache[resourceId].Target as ImageSource;
					}
					else
					{
						IconCache.Remove(resourceId);
					}
				}
			}
			return image;
		}

		/// <summary>
		/// If no further requests exist for this resourceId, we let the caller know by returning true (is this the only instance of demand for this icon, then we want to ask the service)
		/// </summary>
		/// <returns>See above</returns>
		private static bool RememberRequest(string resourceId, BitmapReturnedDelegate callback)
		{
			// True only when this call created the list, meaning no request for the path was
			// outstanding.
			bool hasOnlyOnePendingRequest = false;

			lock (PendingRequests)
			{
				IList<BitmapReturnedDelegate> reqList;
				if (!PendingRequests.TryGetValue(resourceId, out reqList))
				{
					reqList = new List<BitmapReturnedDelegate>();
					PendingRequests.Add(resourceId, reqList);
					hasOnlyOnePendingRequest = true;
				}
				reqList.Add(callback);
			}
			return hasOnlyOnePendingRequest;
		}

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		#endregion
	}
}
