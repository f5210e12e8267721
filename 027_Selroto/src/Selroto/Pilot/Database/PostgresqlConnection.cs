using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// PostgreSQL connection. Change notifications arrive through LISTEN/NOTIFY on the same
    /// connection.
    /// </summary>
    internal class PostgresqlConnection : ConnectionBase
    {
        NpgsqlCommand subscriptionCmd;

        public PostgresqlConnection(string connectString)
        {
            Connection = new NpgsqlConnection(connectString);
            
            try
            {
                Connection.Open();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not connect to Posgresql database '{0}': {1}\n{2}", connectString,
                    e.Message, e.StackTrace));
            }
        }


        #region public overrides

        /// <summary>
        /// Subscribes to changes from the DB.
        /// </summary>
        public override void StartSubscribing()
        {
            // Stopping first prevents a second Notification handler on repeated calls.
            StopSubscribing();
            var n = (NpgsqlConnection)Connection;
            n.Notification += OnNotification;
            // The channel name must match the one the database side uses in NOTIFY.
            subscriptionCmd = new NpgsqlCommand("LISTEN changelog_updated;", n);
            subscriptionCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Unsubscribes from changes from the DB.
        /// </summary>
        public override void StopSubscribing()
        {
            // Removing a handler that was never attached does nothing. No UNLISTEN is sent, so the
            // session stays subscribed.
            var n = (NpgsqlConnection)Connection;
            n.Notification -= OnNotification;

            if (subscriptionCmd != null)
            {
                subscriptionCmd.Dispose();
                subscriptionCmd = null;
            }
        }
        #endregion

        #region protected overrides

        protected override void AddSqlProcessDirectives(IDictionary<string, bool> ifTags)
        { base.AddSqlProcessDirectives(ifTags); 
          // Add throws if "_postgres" is already present.
          ifTags.Add("_postgres", true);
        }
        #endregion

        #region Event handlers

        private void OnNotification(object sender, NpgsqlNotificationEventArgs e)
        {
            SendChangeNotification();
        }
        #endregion
    }
}
