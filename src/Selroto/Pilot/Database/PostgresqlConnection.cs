/*
 * Turns NOTIFY messages on the changelog_updated channel into SendChangeNotification calls, and
 * adds the _postgres directive for query preprocessing. The constructor opens the main connection,
 * and the connect string is kept so StartSubscribing can open the listening one. StartSubscribing
 * and StopSubscribing share the subscription fields. StopSubscribing clears listening and joins
 * the thread before it disposes the command and the connection, so Wait never runs on a disposed
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Npgsql;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// PostgreSQL connection. Change notifications arrive through LISTEN/NOTIFY on a connection of
    /// their own.
    /// </summary>
    internal class PostgresqlConnection : ConnectionBase
    {
        NpgsqlCommand subscriptionCmd;
        readonly string connectString;
        NpgsqlConnection listenConnection;
        Thread listenThread;
        /// <summary>
        /// Volatile so the listen thread sees the flag that StopSubscribing clears from another
        /// thread.
        /// </summary>
        volatile bool listening;

        public PostgresqlConnection(string connectString)
        {
            this.connectString = connectString;
            Connection = new NpgsqlConnection(connectString);
            
            try
            {
                Connection.Open();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not connect to Posgresql database '{0}': {1}\n{2}", Connection.Database,
                    e.Message, e.StackTrace));
            }
        }


        #region public overrides

        /// <summary>
        /// Subscribes to changes from the DB.
        /// </summary>
        public override void StartSubscribing()
        {
            StopSubscribing();
            // Npgsql raises Notification only while its connection reads, so a connection of its
            // own waits for the notifications on a background thread.
            listenConnection = new NpgsqlConnection(connectString);
            listenConnection.Open();
            listenConnection.Notification += OnNotification;
            subscriptionCmd = new NpgsqlCommand("LISTEN changelog_updated;", listenConnection);
            subscriptionCmd.ExecuteNonQuery();
            listening = true;
            // The thread captures this local, not the field, which StopSubscribing sets to null.
            var connection = listenConnection;
            listenThread = new Thread(() =>
            {
                while (listening)
                {
                    // Wait returns after at most 100 ms when nothing arrives, so the loop rechecks
                    // listening and Join returns within about that time.
                    connection.Wait(100);
                }
            }) { IsBackground = true, Name = "PostgresqlConnection LISTEN" };
            listenThread.Start();
        }

        /// <summary>
        /// Unsubscribes from changes from the DB: the listening connection is closed.
        /// </summary>
        public override void StopSubscribing()
        {
            listening = false;
            if (listenThread != null)
            {
                listenThread.Join();
                listenThread = null;
            }

            if (subscriptionCmd != null)
            {
                subscriptionCmd.Dispose();
                subscriptionCmd = null;
            }

            if (listenConnection != null)
            {
                listenConnection.Notification -= OnNotification;
                listenConnection.Dispose();
                listenConnection = null;
            }
        }
        #endregion

        #region protected overrides

        protected override void AddSqlProcessDirectives(IDictionary<string, bool> ifTags)
        { base.AddSqlProcessDirectives(ifTags); 
          // IDictionary.Add throws if _postgres is already in ifTags.
          ifTags.Add("_postgres", true);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Runs on the listen thread; the channel and payload are ignored.
        /// </summary>
        private void OnNotification(object sender, NpgsqlNotificationEventArgs e)
        {
            SendChangeNotification();
        }
        #endregion
    }
}
