using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// A media player that uses an <see cref="WebBrowser"/> to 
    /// display a video element that can have a list of overlays.
    /// </summary>
    public class HtmlMediaPlayerWithOverlays : HtmlMediaPlayer
    {
        /// <summary>
        /// Maps each group handed out by CreateOverlayGroup to the JavaScript object that
        /// represents it; every other method accepts only groups found here.
        /// </summary>
        private readonly Dictionary<HtmlMediaPlayerOverlayGroup, object> overlayGroupsWithScriptObjects;

        /// <summary>
        /// Instantiate a new <see cref="HtmlMediaPlayerWithOverlays"/>. 
        /// </summary>
        /// <param name="browser">The <see cref="WebBrowser"/> that should be used to host the HTML video player.</param>
        public HtmlMediaPlayerWithOverlays(WebBrowser browser) : base(browser)
        {
            overlayGroupsWithScriptObjects = new Dictionary<HtmlMediaPlayerOverlayGroup, object>();
        }

        /// <summary>
        /// Raised when a preview error occurs. 
        /// </summary>
        public event EventHandler<HtmlMediaPlayerOverlayGroupPreviewErrorEventArgs> PreviewError;

        /// <summary>
        /// Should be called when the current position of the media changes to update the visibility of the overlays.
        /// </summary>
        public void UpdateOverlayVisibility(double position)
        {
            InvokeMethod("updateOverlayVisibility", new object[] { position });
        }

        /// <summary>
        /// Create a new <see cref="HtmlMediaPlayerOverlayGroup"/> with the specified in time and duration. 
        /// </summary>
        public HtmlMediaPlayerOverlayGroup CreateOverlayGroup(double inTime, double duration)
        {
            // The script object is created before anything is recorded, so a failing script call
            // leaves no group registered.
            var scriptObject = InvokeMethod("addOverlayGroup", new object[] { inTime, duration });
            var result = new HtmlMediaPlayerOverlayGroup()
            {
                InTime = inTime,
                Duration = duration,
                PreviewErrorMessage = string.Empty
            };
            overlayGroupsWithScriptObjects.Add(result, scriptObject);
            return result;
        }

        /// <summary>
        /// Delete the specified <see cref="HtmlMediaPlayerOverlayGroup"/>.
        /// The group must not be <c>null</c> and must have been created using the <see cref="CreateOverlayGroup"/> method.
        /// </summary>
        public void DeleteOverlayGroup(HtmlMediaPlayerOverlayGroup group)
        {
            // The group is unregistered only after the script removal succeeds; if that call
            // throws, the group remains usable.
            var scriptObject = GetScriptObjectFor(group);
            InvokeMethod("removeOverlayGroup", new object[] { scriptObject });
            overlayGroupsWithScriptObjects.Remove(group);
        }

        /// <summary>
        /// Change the in time and duration of the specified <see cref="HtmlMediaPlayerOverlayGroup"/>.
        /// </summary>
        public void ChangeOverlayGroupBounds(HtmlMediaPlayerOverlayGroup group, double inTime, double duration)
        {
            var scriptObject = GetScriptObjectFor(group);
            InvokeMethod("changeOverlayGroup", new object[] { scriptObject, inTime, duration });
            // The managed bounds are updated only after the script accepts them, keeping both
            // sides in step when the call fails.
            group.InTime = inTime;
            group.Duration = duration;
        }

        /// <summary>
        /// Set the preview error message on the specified <see cref="HtmlMediaPlayerOverlayGroup"/>.
        /// Specify <c>null</c> for the error message to clear a previously set error message. 
        /// </summary>
        public void SetOverlayGroupPreviewErrorMessage(HtmlMediaPlayerOverlayGroup group, string errorMessage)
        {
            var scriptObject = GetScriptObjectFor(group);
            // Null is stored as an empty string, so PreviewErrorMessage is never null after this
            // call.
            var error = errorMessage ?? string.Empty;
            InvokeMethod("setPreviewErrorMessageOnOverlayGroup", new object[] { scriptObject, error });
            group.PreviewErrorMessage = error;
        }

        /// <summary>
        /// Sets or clears a specific error marker for elements in the group that are not contained within the In and Out markers
        /// </summary>
        public void SetOverlayGroupInOutMarkerErrorMessage(HtmlMediaPlayerOverlayGroup group, bool setError)
        {            
            var scriptObject = GetScriptObjectFor(group);
            // Unlike the preview error, this message is sent only to the script and is not stored
            // on the group.
            var error = setError ? "The element is not fully inside the area marked by the In and Out points." : string.Empty;
            InvokeMethod("setInOutMarkerErrorMessageOnOverlayGroup", new object[] { scriptObject, error });
        }

        /// <summary>
        /// Sets or clears a specific error marker for elements in the group that are embedded within another element
        /// that intersects the In and Out markers
        /// </summary>
        public void SetOverlayGroupIntersectingErrorMessage(HtmlMediaPlayerOverlayGroup group, bool setError)
        {            
            var scriptObject = GetScriptObjectFor(group);
            var error = setError ? "The element is intersecting another element in the same layer." : string.Empty;            
            InvokeMethod("setIntersectingErrorMessageOnOverlayGroup", new object[] { scriptObject, error });
        }

        /// <summary>
        /// Clear all overlays in the specified <see cref="HtmlMediaPlayerOverlayGroup"/>.
        /// </summary>
        public void ClearOverlayGroup(HtmlMediaPlayerOverlayGroup group)
        {
            var scriptObject = GetScriptObjectFor(group);
            InvokeMethod("clearOverlayGroup", new object[] { scriptObject });
            group.Overlays.Clear();
        }

        /// <summary>
        /// Remove all existing overlays in the specified <see cref="HtmlMediaPlayerOverlayGroup"/> and add a new list of overlays to the group. 
        /// </summary>
        public void SetOverlaysInGroup(HtmlMediaPlayerOverlayGroup group, IEnumerable<HtmlMediaPlayerOverlay> overlays)
        {
            // The group is checked before the overlays, so an unknown group is reported even when
            // overlays is null.
            var scriptObject = GetScriptObjectFor(group);
            if (overlays == null)
            {
                throw new ArgumentNullException("overlays");
            }
            // If an overlay fails validation inside the loop, the group's Overlays stay empty and
            // endPopulatingOverlayGroup is not called for that group.
            InvokeMethod("beginPopulatingOverlayGroup", new object[] { scriptObject });
            group.Overlays.Clear();
            foreach (var overlay in overlays)
            {
                if (overlay == null)
                {
                    throw new ArgumentException("The overlays enumeration contains a null item.", "overlays");
                }
                if (overlay.ImageUrl == null)
                {
                    throw new ArgumentException("The overlays enumeration contains an item with a null image URL.", "overlays");
                }
                var imageUrlHostAndPort = overlay.ImageUrl.Host + ":" + overlay.ImageUrl.Port;
                var imageUrlWithNoCacheTimeStamp = GetImageUriWithNoCacheTimeStamp(overlay);
                InvokeMethod("addOverlay", new[] { scriptObject, imageUrlWithNoCacheTimeStamp, overlay.RelativeInTime, overlay.Duration, imageUrlHostAndPort });
            }
            InvokeMethod("endPopulatingOverlayGroup", new object[] { scriptObject });
            // The overlays sequence is enumerated a second time here, so a lazily generated
            // sequence is evaluated again and must yield the same items.
            group.Overlays.AddRange(overlays);
        }

        /// <summary>
        /// Add a script and a style for the overlays and then set the body to a simplified video player. 
        /// </summary>
        protected override void CustomizeHtml(PilotVideoPlayerHtmlBuilder builder)
        {
            base.CustomizeHtml(builder);
            builder.AddScript(ResourceUtility.ReadResource("pilot video player with overlays script.js"));
            builder.AddStyle(ResourceUtility.ReadResource("pilot video player with overlays style.css"));
            builder.SetBody(ResourceUtility.ReadResource("pilot video player with overlays body.html"));
        }

        private static string GetImageUriWithNoCacheTimeStamp(HtmlMediaPlayerOverlay overlay)
        {
            // The tick count makes each call produce a different URL, so the browser requests the
            // image again instead of reusing a cached copy.
            var noCacheTimeStamp = "nocachetimestamp=" + DateTime.Now.Ticks;
            string imageUrlWithNoCacheTimeStamp;
            // Uri.Query includes the leading "?", so an existing query such as "a.png?x=1" becomes
            // "a.png?x=1&nocachetimestamp=..." rather than getting a second "?".
            if (string.IsNullOrEmpty(overlay.ImageUrl.Query))
            {
                imageUrlWithNoCacheTimeStamp = overlay.ImageUrl.OriginalString + "?" + noCacheTimeStamp;
            }
            else
            {
                imageUrlWithNoCacheTimeStamp = overlay.ImageUrl.OriginalString + "&" + noCacheTimeStamp;
            }
            return imageUrlWithNoCacheTimeStamp;
        }

        /// <summary>
        /// Raise the PreviewError event. 
        /// </summary>
        private void OnPreviewError(HtmlMediaPlayerOverlayGroup group, string imageOverlayErrorMessage)
        {
            if (PreviewError != null)
            {
                PreviewError(this, new HtmlMediaPlayerOverlayGroupPreviewErrorEventArgs(group, imageOverlayErrorMessage));
            }
        }

        /// <summary>
        /// Get the group object used by the JavaScript code for the specified <see cref="HtmlMediaPlayerOverlayGroup"/>.
        /// </summary>
        private object GetScriptObjectFor(HtmlMediaPlayerOverlayGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            object result;
            if (!overlayGroupsWithScriptObjects.TryGetValue(group, out result))
            {
                throw new ArgumentException("The specified overlay group does not exist.", "group");
            }
            return result;
        }

        /// <summary>
        /// Handle a JavaScript call back for the overlays or the HTML video. 
        /// </summary>
        protected override bool HandleCallback(string action, object argument)
        {
            // Returns true even when no registered group matches, so the base class never receives
            // a PreviewError callback.
            if (action == "PreviewError")
            {                
                dynamic groupScriptObject = argument;
                // A PreviewError handler must not create or delete overlay groups, because
                // changing the dictionary while its keys are enumerated throws
                // InvalidOperationException on the next step.
                foreach (var group in overlayGroupsWithScriptObjects.Keys)
                {
                    if (overlayGroupsWithScriptObjects[group] == groupScriptObject.Group)
                    {
                        OnPreviewError(group, (string)groupScriptObject.PreviewErrorMessage);
                    }
                }
                return true;
            }
            return base.HandleCallback(action, argument);
        }
    }
}
