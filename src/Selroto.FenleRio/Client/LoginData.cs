/*
 * Keeps the login settings for a connection, with defaults for user, database and port, and each
 * property raises a change notification through Set. ParseStatusResponse fills every field from a
 * space-separated status reply and marks the data as logged in, or as logged out when the reply
 * has a single token.
 */
using Selroto.Collections;

namespace Selroto.FenleRio.Client
{
	public class LoginData : NotifyPropertyChangedBase
	{
		private bool isLoggedIn;
	    public LoginData()
	    {
	    }

	    private string user = "Guest";
		private string password = string.Empty;
		private string database = "VizDbServer";
		private string host;
		private int port = 19396;

		public bool IsLoggedIn
		{
			get { return isLoggedIn; }
			set { Set(ref isLoggedIn, value); }
		}

		public string User
		{
			get { return user; }
			set { Set(ref user, value); }
		}

        public string Password
        {
			get { return password; }
			set { Set(ref password, value); }
        }

		public string Database
		{
			get { return database; }
			set { Set(ref database, value); }
		}

		public string Host
		{
			get { return host; }
			set { Set(ref host, value); }
		}

		public int Port
		{
			get { return port; }
			set { Set(ref port, value); }
		}

		/// <summary>
		/// Tokens 1 to 4 are user, database, host and port, so "S alice db h 1234" gives User alice
		/// and Port 1234. IsLoggedIn is set last, so listeners see the other fields already
		/// updated.
		/// </summary>
		internal void ParseStatusResponse(string response)
		{
			var tokens = response.Split(' ');
			if (tokens.Length > 1)
			{
				User = tokens[1];
				Database = tokens[2];
				Host = tokens[3];
				Port = int.Parse(tokens[4]);
				IsLoggedIn = true;
			}
			else
			{
				IsLoggedIn = false;
			}
		}
	}
}
