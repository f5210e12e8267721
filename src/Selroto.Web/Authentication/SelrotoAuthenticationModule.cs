/*
 * Answers HTTP challenges of the "SelrotoLogin" scheme for WebRequest. Authenticate parses the
 * challenge header and takes its uri parameter as a login address. It POSTs the user name and
 * password there and wraps the returned text in an Authorization, which it caches. PreAuthenticate
 * returns the cached Authorization for later requests to the same scheme, host and port with the
 * same user name, so no new challenge is needed. The cache belongs to the module instance, and
 * both paths take the same lock on it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Web;

namespace Selroto.Web.Authentication
{
    public class SelrotoAuthenticationModule : IAuthenticationModule
    {
        public string AuthenticationType
        {
            get { return "SelrotoLogin"; }
        }

        /// <summary>
        /// Returning true lets the framework call PreAuthenticate before a request is sent, so a
        /// cached ticket can go out without waiting for a 401 challenge.
        /// </summary>
        public bool CanPreAuthenticate
        {
            get { return true; }
        }

        public Authorization Authenticate(string challenge, WebRequest request, ICredentials credentials)
        {
            var challenges = ParseChallenge(challenge);
            Uri loginRequestUri = GetSelrotoLoginUri(challenges);
            // The password goes only to a login address at the challenged request's own scheme, host
            // and port, where the ticket is also cached for later requests.
            if (loginRequestUri == null || loginRequestUri.GetLeftPart(UriPartial.Authority) != request.RequestUri.GetLeftPart(UriPartial.Authority))
            {
                return null;
            }

            WebRequest loginRequest = WebRequest.Create(loginRequestUri);
            // Credentials are looked up for the login address under the "SelrotoLogin" scheme;
            // null means none are configured, and returning null declines the challenge.
            NetworkCredential networkCredentials = GetSelrotoLoginCredentials(credentials, loginRequestUri);
            if (networkCredentials == null)
            {
                return null;
            }
            // A new request is created with the query appended and replaces the one from the line
            // above, so method, length and headers must be set after this call.
            loginRequest = AddCredentialsToUri(loginRequest, networkCredentials);

            loginRequest.Method = "POST";
            // The body is empty; Mono, unlike .NET, sends no length for it unless told, and servers
            // answer a POST without one with 411.
            loginRequest.ContentLength = 0;
            var httpWebRequest = loginRequest as HttpWebRequest;
            if (httpWebRequest != null)
            {
                httpWebRequest.Accept = "text/plain";
            }
            else
            {
                loginRequest.Headers.Add("Accept", "text/plain");
            }

            ServicePoint servicePoint = httpWebRequest != null ? httpWebRequest.ServicePoint : null;
            // When the service point is already at its connection limit, the limit is raised by
            // one so the login request can open a connection of its own.
            if (servicePoint != null && servicePoint.CurrentConnections >= servicePoint.ConnectionLimit)
            {
                servicePoint.ConnectionLimit = servicePoint.CurrentConnections + 1;
            }

            string ticket;

            // For HTTP requests GetResponse throws WebException on an error status, so a rejected
            // login leaves Authenticate by exception and nothing is cached.
            using (WebResponse response = loginRequest.GetResponse())
            {
                using (var responseStream = response.GetResponseStream())
                {
                    if (responseStream == null)
                    {
                        throw new AuthenticationException("Failed to create response stream.");
                    }

                    using (var streamReader = new System.IO.StreamReader(responseStream))
                    {
                        ticket = streamReader.ReadToEnd();
                    }
                }
            }

            // Only a leading upper-case "A" is lowered; for example "Abc12" becomes "abc12", while
            // "bAc" is left unchanged.
            if (ticket.StartsWith("A"))
            {
                ticket = "a" + ticket.Substring(1);
            }

            Authorization authorization = new Authorization("SelrotoLogin " + ticket);
            // The key is the login address's authority, which the check above made equal to the
            // request's, so PreAuthenticate finds this entry from the request URI.
            AddAuthorizationToCache(loginRequestUri, networkCredentials.UserName, authorization);

            return authorization;
        }

        public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
        {
            Uri uri = request.RequestUri;
            NetworkCredential networkCredentials = GetSelrotoLoginCredentials(credentials, uri);
            if (networkCredentials == null)
            {
                return null;
            }
            return GetAuthorization(uri, networkCredentials.UserName);
        }

        private static WebRequest AddCredentialsToUri(WebRequest loginRequest, NetworkCredential networkCredentials)
        {
            // Values are URL-encoded, so a user name "a b" is sent as "User=a+b".
            string parameterizedUri = loginRequest.RequestUri.AbsoluteUri + string.Format("?User={0}&Passwd={1}&source=foobar",
                                                                                          HttpUtility.UrlEncode(networkCredentials.UserName),
                                                                                          HttpUtility.UrlEncode(networkCredentials.Password));
            return WebRequest.Create(parameterizedUri);
        }

        private static Dictionary<string, Dictionary<string, string>> ParseChallenge(string challengeString)
        {
            var challenges = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> currentChallenge = null;
            var tokenBuilder = new StringBuilder();
            bool inString = false;
            foreach (char c in challengeString)
            {
                // The quote toggles the state and is still appended, so quoted values keep their
                // quotes until AddKeyValue trims them, and spaces or commas inside quotes stay in
                // the value.
                if (c == '"')
                {
                    inString = !inString;
                }

                if (!inString)
                {
                    // Schema/key-value separation character
                    if (char.IsWhiteSpace(c))
                    {
                        string schema = tokenBuilder.ToString().Trim();
                        // An empty token comes from repeated spaces or a space after a comma and
                        // is skipped, so "a=1, b=2" stays in one challenge.
                        if (string.IsNullOrEmpty(schema))
                        {
                            continue;
                        }
                        currentChallenge = new Dictionary<string, string>();
                        // Dictionary.Add throws ArgumentException if the same scheme name appears
                        // twice.
                        challenges.Add(schema, currentChallenge);
                        tokenBuilder.Clear();
                        continue;
                    }

                    // Key-value separator character
                    if (c == ',')
                    {
                        AddKeyValue(currentChallenge, tokenBuilder);
                        tokenBuilder.Clear();
                        continue;
                    }
                }

                tokenBuilder.Append(c);
            }

            // A value whose quote is never closed is dropped, because the last pair is added only
            // outside quotes.
            if (currentChallenge != null && !inString)
            {
                AddKeyValue(currentChallenge, tokenBuilder);
            }

            return challenges;
        }

        private static void AddKeyValue(Dictionary<string, string> currentChallenge, StringBuilder tokenBuilder)
        {
            // The split is at the first '=' only, so "k=a=b" gives the key "k" and the value
            // "a=b". Each token must contain '=' for divider[1] to exist.
            string[] divider = tokenBuilder.ToString().Split(new[] {'='}, 2);
            // Trim removes quotes from both ends only. A repeated key within one challenge makes
            // Add throw.
            currentChallenge.Add(divider[0], divider[1].Trim('"'));
        }

        private static Uri GetSelrotoLoginUri(Dictionary<string, Dictionary<string, string>> challenges)
        {
            Dictionary<string, string> selrotoLoginChallenge;
            string selrotoLoginUriString;
            if (challenges.TryGetValue("SelrotoLogin", out selrotoLoginChallenge) &&
                selrotoLoginChallenge.TryGetValue("uri", out selrotoLoginUriString))
            {
                // The Uri constructor throws UriFormatException for a relative or malformed value
                // instead of returning null.
                return new Uri(selrotoLoginUriString);
            }
            return null;
        }

        private static NetworkCredential GetSelrotoLoginCredentials(ICredentials credentials, Uri loginRequestUri)
        {
            return credentials.GetCredential(loginRequestUri, "SelrotoLogin");
        }

        #region Authorization cache.

        private readonly Dictionary<string, Dictionary<string, Authorization>> authorizationCache = new Dictionary<string, Dictionary<string, Authorization>>();

        private void AddAuthorizationToCache(Uri uri, string userName, Authorization authorization)
        {
            lock (authorizationCache)
            {
                Dictionary<string, Authorization> sessionCache = GetAuthorizationSiteCache(uri);
                if (sessionCache == null)
                {
                    sessionCache = new Dictionary<string, Authorization>();
                    authorizationCache.Add(uri.GetLeftPart(UriPartial.Authority), sessionCache);
                }

                // A new login for the same user and authority replaces the earlier ticket.
                sessionCache[userName] = authorization;
            }
        }

        private Authorization GetAuthorization(Uri uri, string userName)
        {
            lock (authorizationCache)
            {
                Dictionary<string, Authorization> sessionCache = GetAuthorizationSiteCache(uri);
                if (sessionCache == null)
                {
                    return null;
                }
                Authorization authorization;
                if (sessionCache.TryGetValue(userName, out authorization))
                {
                    return authorization;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the shared dictionary without locking, so callers must already hold the lock on
        /// authorizationCache.
        /// </summary>
        private Dictionary<string, Authorization> GetAuthorizationSiteCache(Uri uri)
        {
            string key = uri.GetLeftPart(UriPartial.Authority);
            Dictionary<string, Authorization> sessionCache;
            if (authorizationCache.TryGetValue(key, out sessionCache))
            {
                return sessionCache;
            }
            return null;
        }

        #endregion
    }
}
