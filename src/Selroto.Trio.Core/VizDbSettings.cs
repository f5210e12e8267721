/*
 * Holds four bound string settings with defaults set in the constructor. ToString joins name
 * server, database, user name and password with colons, so a new instance gives
 * "localhost:VizDb:Guest:".
 */
namespace Selroto.Trio.Core
{
    public class VizDbSettings
    {
        #region binding
        public string NameServer { get; set; }
        public string DataBase { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        #endregion

        public VizDbSettings()
        {
            NameServer = "localhost";
            DataBase = "VizDb";
            UserName = "Guest";
            Password = string.Empty;
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}:{3}", NameServer, DataBase, UserName, Password);
        }
    }
}
