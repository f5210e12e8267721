using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using Selroto.Web.Authentication;

namespace Selroto.Web.Utilities
{
  using System.Net.Security;
  using System.Threading.Tasks;

  /// <summary>
  /// Shared helpers for plain, authenticated and Rx-based web requests.
  /// </summary>
  public static class WebRequestUtils
  {
    /// <exception cref="ArgumentNullException"><paramref name="uri"/> is missing.</exception>
    /// <exception cref="NullReferenceException">Invalid response or stream from <paramref name="uri"/>.</exception>
    /// <exception cref="IOException">Unable to read text from stream.</exception>
    public static string ReadText(Uri uri)
    {
      // The uri is checked before any request is created, so a null fails with
      // ArgumentNullException rather than deep in WebRequest.
      if (uri == null) 
      {
        throw new ArgumentNullException("uri", "An URI must be supplied to read the text from.");
      }

      var response = WebRequest.Create(uri).GetResponse();
      if (response == null) 
      {
        throw new NullReferenceException("Invalid response returned when accessing " + uri);
      }

      var responseStream = response.GetResponseStream();
      if (responseStream == null)
      {
        throw new NullReferenceException("Invalid stream returned when accessing " + uri);
      }

      // Decodes with the StreamReader default of UTF-8 with byte-order-mark detection, whatever
      // charset the server declares.
      using (response)
      using (var reader = new StreamReader(responseStream))
      {
        return reader.ReadToEnd();
      }
    }

    /// <summary>
    /// The prefix registration is process-wide, so every later WebRequest.Create for matching URIs
    /// uses these credentials; the factory is returned so the caller can change it afterwards.
    /// </summary>
    public static AuthenticatingWebRequestCreate RegisterAuthenticatingWebRequestForPrefix(string prefix, ICredentials credentials)
    {
      var factory = new AuthenticatingWebRequestCreate
      {
        Credentials = credentials
      };
      // RegisterPrefix returns false without throwing when the prefix is already registered,
      // leaving the earlier factory in place.
      WebRequest.RegisterPrefix(prefix, factory);
      return factory;
    }

    /// <summary>
    /// Builds a readable report of a certificate validation failure; the address line is included
    /// only when the sender is an HttpWebRequest.
    /// </summary>
    public static string CreateInvalidServerCertificateMessage(object sender, X509Certificate certificate, X509Chain chain,
      SslPolicyErrors sslPolicyErrors)
    {
      var errorMessage = string.Empty;
      if (sender is HttpWebRequest)
      {
        errorMessage += string.Format("Address: {0}", ((HttpWebRequest)sender).Address);
      }
      errorMessage += Environment.NewLine;
      errorMessage += string.Format("SslPolicyErrors = {0}", sslPolicyErrors);
      errorMessage += Environment.NewLine;
      errorMessage += "Status messages:" + Environment.NewLine +
                      string.Join(Environment.NewLine, chain.ChainStatus.Select(status => status.StatusInformation));
      errorMessage += Environment.NewLine;
      errorMessage += "Certificate:" + Environment.NewLine;
      errorMessage += certificate.ToString(false);
      return errorMessage;
    }

    public static IObservable<WebResponse> WriteRequestStreamAndGetResponse(this WebRequest request, Action<Stream> writeToRequestStream)
    {
      // The response is requested only after the write callback has run on the request stream; the
      // callback must write the whole body and close the stream.
      return from reqStream in Observable.FromAsyncPattern<Stream>(request.BeginGetRequestStream, request.EndGetRequestStream)()
             .Do(writeToRequestStream) // Write.
             from response in Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
             select response; // To observable of response.
    }

    public static IObservable<T> UploadItemAsync<T>(Uri uri, string method, Action<Stream> writeRequest, Func<WebResponse, T> parseResponse)
    {
      var request = WebRequest.Create(uri);
      request.Method = method;
      return request.UploadItemAsync(writeRequest, parseResponse);
    }

    /// <summary>
    /// parseResponse runs once per response; any exception it throws reaches subscribers as
    /// OnError.
    /// </summary>
    public static IObservable<T> UploadItemAsync<T>(this WebRequest request, Action<Stream> writeRequest, Func<WebResponse, T> parseResponse)
    {
      return from response in request.WriteRequestStreamAndGetResponse(writeRequest)
             select parseResponse(response); // To observable of item.
    }

    /// <summary>
    /// Gets the document from the Uri and returns it as XDocument.
    /// Add namespace 'Selroto.Vdf.Extensions' to simplify the XDocument processing.
    /// </summary>
    /// <param name="documentUri">The uri to the document</param>
    /// <param name="acceptedFormat">The media type accepted. If this string is not null or empty, the value will be assigned to the Accept header of the HTTP request.</param>
    /// <param name="cancel">Optional CancellationToken. If supplied, the task will abort when the operation gets cancelled.</param>
    /// <returns>XDocument</returns>
    /// <exception cref="TimeoutException">The document was not fetched within the limited time.</exception>
    /// <exception cref="AggregateException">Unknown error occured during web request. Inspect InnerExceptions.</exception>
    public static XDocument LoadXDocument(Uri documentUri, string acceptedFormat = null, CancellationToken cancel = default(CancellationToken))
    {
      var request = (HttpWebRequest)WebRequest.Create(documentUri);
      if (!String.IsNullOrEmpty(acceptedFormat))
      {
        request.Accept = acceptedFormat;
      }

      XDocument doc = null;
      // A faulted fetch rethrows from t.Result inside the continuation, so Wait raises an
      // AggregateException carrying the original error; a cancelled wait raises
      // OperationCanceledException.
      Task<WebResponse>.Factory
          .FromAsync(new Func<AsyncCallback, object, IAsyncResult>(request.BeginGetResponse), request.EndGetResponse, request)
          .ContinueWith(t =>
          {
            using (WebResponse response = t.Result)
            {
              using (Stream stream = response.GetResponseStream())
              {
                doc = XDocument.Load(stream);
              }
            }
          })
          .Wait(cancel);

      // Wait returns only once the continuation has finished, so doc is either loaded or the
      // method has already thrown.
      return doc;
    }
  }
}
