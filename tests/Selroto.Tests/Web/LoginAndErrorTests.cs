/*
 * Tests of the SelrotoLogin authentication module, per-prefix credentials and the error document.
 * LoginServer serves three paths: a login path that answers with a ticket built from the lengths
 * of user and password, a protected path that accepts only that ticket and otherwise challenges
 * with a login URI, and a path whose challenge has no login URI. Each login test registers the
 * module, reads through WebRequest and checks which requests reached the server. The last two
 * tests write an ErrorDocument, parse it back, and check which documents are invalid.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Selroto.Web;
using Selroto.Web.Authentication;
using Selroto.Web.Utilities;
using Xunit;

namespace Selroto.Tests.Web
{
  /// <summary>SelrotoLogin tickets, credentials per URL prefix and the error document.</summary>
  public class LoginAndErrorTests
  {
    private static HttpStandIn LoginServer()
    {
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        switch (request.Path)
        {
          case "/login":
            // The ticket is 'A' followed by both lengths: user 'me' (2) and password 'pass word'
            // (9) give 'A29'.
            return new Reply(200, "text/plain", "A" + request.Query["User"].Length + request.Query["Passwd"].Length);
          case "/secure":
            // Only 'SelrotoLogin a29' is accepted, in lower case, so the first test passes only if
            // the ticket from the login body reaches the header in that form; anything else is
            // challenged with the login URI.
            return request.Headers["Authorization"] == "SelrotoLogin a29"
              ? new Reply(200, "text/plain", "inside")
              : new Reply(401, "text/plain", "no").With("WWW-Authenticate", "SelrotoLogin uri=\"" + server.At("login") + "\", realm=\"r\"");
          case "/nouri":
            return new Reply(401, "text/plain", "no").With("WWW-Authenticate", "SelrotoLogin realm=\"r\"");
        }
        return null;
      });
      // Plain requests for this server, whatever other tests registered for 127.0.0.1: their
      // PreAuthenticate makes Mono send Basic up front and then not answer the challenge.
      WebRequest.RegisterPrefix(server.Base.ToString(), new PlainRequests());
      return server;
    }

    private sealed class PlainRequests : IWebRequestCreate
    {
      public WebRequest Create(Uri uri)
      {
        // CreateDefault ignores registered prefixes, so requests made here get no credentials or
        // pre-authentication from other creators.
        return WebRequest.CreateDefault(uri);
      }
    }

    private static string Read(Uri uri, ICredentials credentials = null)
    {
      var request = WebRequest.Create(uri);
      // Without credentials, the request keeps whatever Credentials its creator set, such as those
      // from a prefix registration.
      request.Credentials = credentials ?? request.Credentials;
      using (var response = request.GetResponse())
        return new StreamReader(response.GetResponseStream()).ReadToEnd();
    }

    [Fact]
    public void SelrotoLoginChallengeIsAnsweredWithATicket()
    {
      // AuthenticationManager keeps registered modules for the whole process, and each test
      // registers the module before its requests.
      AuthenticationManager.Register(new SelrotoAuthenticationModule());
      using (var server = LoginServer())
      {
        // The first request to secure is challenged; the module then posts the credentials to the
        // login URI and retries with the ticket.
        Assert.Equal("inside", Read(server.At("secure"), new NetworkCredential("me", "pass word")));

        var login = server.Requests.Single(r => r.Path == "/login");
        Assert.Equal("POST", login.Method);
        Assert.Equal("me", login.Query["User"]);
        Assert.Equal("pass word", login.Query["Passwd"]);
        // The login request also carries source 'foobar' and asks for text/plain.
        Assert.Equal("foobar", login.Query["source"]);
        Assert.Equal("text/plain", login.Headers["Accept"]);
        Assert.Equal("SelrotoLogin a29", server.Requests.Last().Headers["Authorization"]);
      }
    }

    [Fact]
    public void ChallengeWithoutLoginUriIsNotAnswered()
    {
      AuthenticationManager.Register(new SelrotoAuthenticationModule());
      using (var server = LoginServer())
      {
        // With no uri in the challenge, no login takes place and the 401 reaches the caller as a
        // WebException.
        var error = Assert.Throws<WebException>(() => Read(server.At("nouri"), new NetworkCredential("me", "pw")));

        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
        Assert.DoesNotContain(server.Requests, r => r.Path == "/login");
      }
    }

    [Fact]
    public void ChallengeNamingAnotherServerGetsNoPassword()
    {
      AuthenticationManager.Register(new SelrotoAuthenticationModule());
      using (var other = LoginServer())
      using (var server = new HttpStandIn(request => new Reply(401, "text/plain", "no").With("WWW-Authenticate", "SelrotoLogin uri=\"" + other.At("login") + "\"")))
      {
        // This server is built directly rather than by LoginServer, so its prefix is registered
        // here.
        WebRequest.RegisterPrefix(server.Base.ToString(), new PlainRequests());

        var error = Assert.Throws<WebException>(() => Read(server.At("secure"), new NetworkCredential("me", "pw")));

        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
        Assert.Empty(other.Requests);
      }
    }

    [Fact]
    public void ChallengeWithoutSelrotoLoginCredentialsIsNotAnswered()
    {
      AuthenticationManager.Register(new SelrotoAuthenticationModule());
      using (var server = LoginServer())
      {
        var credentials = new CredentialCache();
        // Credentials exist only for the Basic scheme, and the test expects no login with them.
        credentials.Add(server.Base, "Basic", new NetworkCredential("me", "pw"));

        var error = Assert.Throws<WebException>(() => Read(server.At("secure"), credentials));

        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
        Assert.DoesNotContain(server.Requests, r => r.Path == "/login");
      }
    }

    [Fact]
    public void CredentialsAndCookiesArePerUrlPrefix()
    {
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        // A request without the expected Basic header is challenged. Once authorized, the reply
        // echoes the Cookie header it got and sets a session cookie.
        if (request.Headers["Authorization"] != "Basic dTpw")
          return new Reply(401, "text/plain", "no").With("WWW-Authenticate", "Basic realm=\"r\"");
        return new Reply(200, "text/plain", request.Headers["Cookie"] ?? "none").With("Set-Cookie", "session=7; Path=/");
      });
      using (server)
      {
        // The second read returning session=7 shows that the cookie set on the first reply goes
        // out again with a later request under the same prefix.
        WebRequestUtils.RegisterAuthenticatingWebRequestForPrefix(server.Base.ToString(), new NetworkCredential("u", "p"));

        Assert.Equal("none", Read(server.At("a")));
        Assert.Equal("session=7", Read(server.At("b")));
      }
    }

    [Fact]
    public void ErrorDocumentIsWrittenAndParsedBack()
    {
      // The document gets a one-line description, a detail, a debug line and an extension element
      // in another namespace.
      var document = new ErrorDocument("Saving failed");
      document.AddErrorDetail("disk full");
      document.AddDebugInformation("at line 3");
      document.ElementExtensions.Add("hint", "urn:other", "retry");

      var text = document.ToString();
      var parsed = ErrorDocument.Parse(text);

      // The root is written with the verr prefix.
      Assert.StartsWith("<verr:error", text);
      Assert.True(parsed.IsValid);
      Assert.Equal("Saving failed", parsed.Description);
      Assert.Equal("disk full", parsed.ErrorDetails.Single());
      Assert.Equal("at line 3", parsed.DebugInformation.Single());
      Assert.Equal("retry", parsed.ElementExtensions.Single().ExtensionElement.Value);
    }

    [Fact]
    public void InvalidErrorDocumentsAreNotWritten()
    {
      var multiLine = new ErrorDocument("two\nlines");
      var foreign = new ErrorDocument("ok");
      // This extension uses the error document's own namespace; it and the description with a line
      // break are both expected to make IsValid false.
      foreign.ElementExtensions.Add("own", "http://selroto.com/2012/selroto-error", "x");

      Assert.False(multiLine.IsValid);
      Assert.False(foreign.IsValid);
      // WriteTo refuses an invalid document by throwing an AggregateException.
      Assert.Throws<AggregateException>(() => multiLine.WriteTo(System.Xml.XmlWriter.Create(new StringWriter())));
    }
  }
}
