using System;
using System.Globalization;
using System.Net;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    public class VideoClipPathConverter : ValueConverterBase<VideoClipPathConverter>
    {
        #region Overrides of ValueConverterBase<VideoClipPathConverter>

        /// <summary>
        /// The result is the input URL, or the redirect target for "/physical" links. An empty or
        /// null input, and any request failure, give an empty string.
        /// </summary>
        public override object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var url = values as string;

                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }  
                
                //handle physical sources in MAM
                if (url.EndsWith("/physical"))
                {
                    //allow this setting for this connection
                    var requestToMamClient = (HttpWebRequest) WebRequest.Create(new Uri(url));

                    //this is the default setting, be explicit about it anyway.  
                    //WebRequest will follow redirects from the original URI to the new one.
                    requestToMamClient.AllowAutoRedirect = true;

                    //Generate a Authorization header automatically.  
                    //(if the server authentication scheme is in the same domain)
                    requestToMamClient.PreAuthenticate = true;

                    // This is a synchronous network call on the binding thread, so the UI waits
                    // until the server responds.
                    var httpWebResponse = requestToMamClient.GetResponse();

                     // We are not interested in downloading any content, so close the connection
                     httpWebResponse.Close();
                    // ResponseUri reflects the last redirect, so this is the final location of the
                    // clip.
                    return httpWebResponse.ResponseUri.ToString();
                }

                return url;
            } 
            catch (Exception)
            {
                // Resolving failed - fall back to an empty path.
            }
            return string.Empty;
        }

        #endregion
    }
}
