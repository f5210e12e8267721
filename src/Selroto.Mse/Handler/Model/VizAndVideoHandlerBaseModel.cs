using System.Collections.Generic;
using Selroto.Utilities.Logging;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Transformers;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Handler.Model
{
    /// <summary>
    /// This class represents both Viz Engine, and MVCP/video handlers.
    /// </summary>
    public abstract class VizAndVideoHandlerBaseModel : HandlerBaseModel
    {
        private string _statusString = string.Empty;

        /// <summary>
        /// The host name of the handler.
        /// </summary>
        public abstract string Host { get; set; }

        /// <summary>StatusString is the plain_text status returned from the server. EG "good" or "error: jam".</summary>
        [Bind("status")]
        public string StatusString
        {
            get => _statusString;

            set
            {
                // Null and empty status text both map to Uninitialized, so a cleared status never
                // keeps the previous Good, Error or Fail state.
                if (!string.IsNullOrEmpty (value))
                {
                    // Matching is by prefix and case-sensitive: "error: jam" gives Error, while
                    // "Good" or " good" with a leading space gives Uninitialized.
                    if (value.StartsWith("good"))
                    {
                        Status = HandlerStatus.Good;
                    }
                    else if (value.StartsWith("error"))
                    {
                        Status = HandlerStatus.Error;
                    }
                    else if (value.StartsWith("fail"))
                    {
                        Status = HandlerStatus.Fail;
                    }
                    else
                    {
                        Status = HandlerStatus.Uninitialized;
                    }
                }
                else
                {
                    Status = HandlerStatus.Uninitialized;
                }

                // Status is set before the text is stored, so listeners of Status see the new
                // state before the StatusString change is raised.
                Set(ref _statusString, value);
            }
        }

        private HandlerStatus _status;

        /// <summary>
        /// A version of <see cref="StatusString"/> but with all weird possibilities replaced with fixed types.
        /// </summary>
        public HandlerStatus Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        private bool _connected;
        /// <summary>
        /// Determines whether the channel is connected or not.
        /// True means channel is connected to a graphics engine.
        /// False means it is not connected.
        /// </summary>
        [Bind("connected", Transformer = typeof(YesNoBooleanTransformer))]
        public virtual bool Connected
        {
            get => _connected;
            set => Set(ref _connected, value);
        }

        /// <summary>
        /// -1 means no reading. ClearMemoryUsage puts this value back, and the calculators return
        /// it when an engine reply cannot be parsed.
        /// </summary>
        private int _systemMemoryUsage = -1;
        /// <summary>
        /// System memory usage as a percentage.
        /// -1 is default
        /// </summary>
        public int SystemMemoryUsage
        {
            get => _systemMemoryUsage;
            set => Set(ref _systemMemoryUsage, value);
        }

        private int _textureMemoryUsage = -1;
        /// <summary>
        /// Texture memory usage as a percentage.
        /// -1 is default state
        /// </summary>
        public int TextureMemoryUsage
        {
            get => _textureMemoryUsage;
            set => Set(ref _textureMemoryUsage, value);
        }

        private string _method;
        /// <summary>
        /// Determines which status method to use.
        /// </summary>
        [Bind("method")]
        public string Method
        {
            get => _method;
            set => Set(ref _method, value);
        }

        private string _publishingPointUri = string.Empty;
        [BindText(SubPath = "publishing_point_uri")]
        public string PublishingPointUri
        {
            get => _publishingPointUri;
            set => Set (ref _publishingPointUri, value);
        }

        private string _publishingPointId;
        [BindText(SubPath = "publishing_point_atom_id")]
        public string PublishingPointId
        {
            get => _publishingPointId;
            set => Set(ref _publishingPointId, value);
        }

        protected VizAndVideoHandlerBaseModel()
        {
        }

        /// <summary>
        /// Tells the MSE to check the connection state of this handler.
        /// If the connection check fails on MSE you may not receive a status update for this handler.
        /// To detect if this request fails, you may check the status update schedule journal.
        /// </summary>
        public virtual void RefreshStatus()
        {
            RunCheckConnectionLogic(Name);
        }

        /// <summary>
        /// Clears the data that was received from the viz engine or video handler prior to the disconnect
        /// </summary>
        public void ClearMemoryUsage()
        {
            SystemMemoryUsage = -1;
            TextureMemoryUsage = -1;
        }

        protected void RunCheckConnectionLogic(string handlerName)
        {
            // The MSE check_connection logic takes the handler path as its only parameter.
            Dictionary<string, string> parameterPairs = new Dictionary<string, string>(1) { { "handler_path", handlerName } };

            // With no dispatcher or no connection, nothing is scheduled and a warning is logged
            // instead. No status update follows in that case.
            var mseConnection = Dispatcher?.MseConnection;
            if (mseConnection != null)
            {
                mseConnection.Schedule("/logic/check_connection", string.Empty, parameterPairs);
                AppLog.Info($"Refreshing status for handler {handlerName}");
            }
            else
            {
                AppLog.Warning($"Could not refresh the status for handler {handlerName} since it does not have an MseConnection.");
            }
        }
    }
}
