using System;
using System.IO;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Browsing.Feeds.Interfaces;
namespace Selroto.Browsing.Feeds.Models
{
   /// <summary>
   /// The result of downloading a feed.
   /// </summary>
   public class DownloadUriResult : IDownloadUriResult
   {
      public DownloadUriResult(System.Net.HttpStatusCode statusCode, string content)
      {
         StatusCode = statusCode;
         Content = content;
      }

      public DownloadUriResult(System.Net.WebResponse response)
      {
         StatusCode = System.Net.HttpStatusCode.OK;
         var httpWebResponse = response as System.Net.HttpWebResponse;
         if (httpWebResponse != null)
         {
            StatusCode = httpWebResponse.StatusCode;
         }

         // A response with no stream leaves Content null.
         using(var stream = response.GetResponseStream())
         {
            if (stream == null)
            {
               return;
            }

            // The body is buffered so it can be read twice: once to find the declared encoding,
            // then again to decode it.
            using(var buffer = new MemoryStream())
            {
               stream.CopyTo(buffer);

               buffer.Position = 0;

               System.Text.Encoding encoding;
               try
               {
                  var reader = new XmlTextReader(buffer)
                  {
                     // GSA provides no Dtd, so it will throw an exception if set to Parse
                     DtdProcessing = DtdProcessing.Ignore
                  };
                  // Reading up to the root element is what makes the XML declaration's encoding
                  // available.
                  reader.MoveToContent();
                  encoding = reader.Encoding;
               }
               catch (XmlException)
               {
                  // Feeds must have utf-8 encoding, so if we're getting an exception here it might be
                  // because the encoding is specified as something different (eg. "what?").
                  encoding = System.Text.Encoding.UTF8;
               }

               // The rewind is required because the reader above consumed the buffer.
               buffer.Position = 0;
               Content = new StreamReader(buffer, encoding).ReadToEnd();
            }
         }
      }

      public System.Net.HttpStatusCode StatusCode
      {
         get; 
         private set;
      }

      public string Content
      {
         get; 
         private set;
      }
   }
}
