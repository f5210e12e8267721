using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Converters.Vdom;
using Selroto.Vdf.Modeling;
using Selroto.FenleRio.Client;
using Selroto.FenleRio.Client.Parsers;
using Selroto.FenleRio.Image;
using Selroto.FenleRio.Interfaces;
using Selroto.FenleRio.Internal;

namespace Selroto.FenleRio
{
    /// <summary>
    /// A layer of abstraction over all the commands available to a Viz engine server.
    /// </summary>
    /// 

    public class VizCommander 
    {
        /// <summary>
        /// Do not initialize when connected.
        /// </summary>
        ///

        private readonly bool initialize = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="VizCommander"/> class.
        /// The communication layer is VizClient, and TextResponseParser is used for viz responses.
        /// </summary>
        /// 
        public VizCommander()
        {
            Client = new VizClient();

            // One parser instance is registered for both requests and responses, so text queries
            // are encoded and decoded by the same object. Icon and snapshot parsers only decode
            // responses.
            TextQueryParser tparser = new TextQueryParser();
            Client.RegisterRequestParser(tparser);
            Client.RegisterResponseParser(tparser);
            Client.RegisterResponseParser(new IconQueryParser());
            Client.RegisterResponseParser(new SnapshotQueryParser());
            // Create the renderer
            Renderer = new VizEngineRenderer { Commander = this, RendererId = "RENDERER" };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VizCommander"/> class.
        /// </summary>
        /// <param name="client">The fenlerio client.</param>
        /// 
        public VizCommander(IVizClient client)
        {
            // No parsers are registered here, so the given client must already be able to handle
            // text queries.
            Client = client;
            // Create the renderer
            Renderer = new VizEngineRenderer { Commander = this, RendererId = "RENDERER" };
        }

        internal VizCommander(bool initialize):this()
        {
            // Runs after this(), so the parsers and renderer are already set up; only the ON AIR
            // and version checks on connect are affected.
            this.initialize = initialize;
        }

        /// <summary>
        /// Gets or sets the dispatcher.
        /// </summary>
        /// <value>The dispatcher.</value>
        public IPortableDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Gets the fenlerio client.
        /// </summary>
        public IVizClient Client { get; private set; }
        /// <summary>
        /// Gets the renderer.
        /// </summary>
        public VizEngineRenderer Renderer { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return Client != null && Client.Connected;
            }
        }

        /// <summary>
        /// Connects to a viz engine server.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public void ConnectBlocking(string host, int port)
        {
            // Wait() rethrows a connect failure as an AggregateException. The engine vitals are
            // read only after the connection has succeeded.
            Client.Connect(host, port).Wait();
            InterrogateVizVitals();
        }


        /// <summary>
        /// Connects to a viz engine server.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        [Obsolete("This method is unsafe; use ConnectBlocking() instead")]
        public Task Connect(string host = "localhost", int port = 6100)
        {
            return Client.Connect(host, port).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Rethrowing the inner exception makes the returned task fault with the real
                    // connection error instead of a nested AggregateException.
                    throw t.Exception.InnerException;
                }
                // This runs on a thread-pool thread and blocks it while waiting for ON AIR.
                InterrogateVizVitals();
            });
        }

        /// <summary>
        /// Disconnects from the viz server.
        /// </summary>
        public Task Disconnect()
        {
            return Client.Disconnect();
        }

        /// <summary>
        /// Returns the version of the viz engine server.
        /// </summary>
        public Task<string> GetVersion()
        {
            return StartNewTextQuery("MAIN VERSION");
        }

        /// <summary>
        /// Gets a value indicating whether there is a scene at the specified path
        /// </summary>
        /// <param name="path">The complete path to the scene</param>
        /// <returns>Yay of Nay</returns>
        public Task<bool> SceneExists(string path)
        {
            string poolObject = path;
            // Adds the pool prefix only when it is missing, so "a/b" and "SCENE*a/b" send the same
            // command. The engine answers "1" when the scene exists.
            if (!poolObject.StartsWith("SCENE*"))
            {
                poolObject = "SCENE*" + poolObject;
            }
            return StartNewTextQuery(poolObject + " EXIST")
                .ContinueWith(t => t.Result == "1");
        }

        /// <summary>
        /// Loads the scene at the specified path.
        /// </summary>
        /// <param name="path">The path to the scene.</param>
        /// <returns></returns>
        public Task<string> LoadScene(string path)
        {
            // Unlike SceneExists, the SCENE* prefix is always added here. A path that already has
            // the prefix would be sent with it twice.
            return StartNewTextQuery(string.Format("SCENE*{0} LOAD", path));
        }

        /// <summary>
        /// Starts a new viz query.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="waitForResponse">if set to <c>true</c> the call will wait until it has recieved a response.</param>
        /// <returns></returns>
        /// <exception cref="QueryException">Thrown when waitForResponse is true, and the request did not recieve a response from viz</exception>
        public Task<string> StartNewTextQuery(string command, bool waitForResponse = true)
        {
            var timer = new HighResolutionTimer();

            return Client.Query(new VizRequest { Request = command, ResponseType = QueryType.Text }, waitForResponse)
            .ContinueWith(t =>
            {
                // Checked first, so a faulted query throws before t.Result is read. Reading
                // t.Result on a faulted task would throw an AggregateException instead.
                VizEngineRenderer.ThrowIfFaulted(t, "Exception in StartNewTextQuery.");

                // In fire-and-forget mode the engine's reply is never inspected, so the result is
                // always an empty string.
                if (!waitForResponse)
                {
                    return string.Empty;
                }
                if (t.IsCompleted && t.Result != null)
                {
                    var response = (VizResponse<string>)t.Result;
                    // Any failed transport response, and any payload starting with "ERROR <",
                    // becomes an empty string. Callers cannot tell this apart from a real empty
                    // answer; Login and Logout read the raw reply through StartNewQuery instead.
                    if (response.Failed || IsErrorResponse(response.PayLoad))
                    {
                        AppLog.Warning("Query failed or an error was returned:");
                        // The request is passed through RedactSecrets so that credentials sent by
                        // Login never appear in the log.
                        AppLog.Warning("\tRequest: {0}", RedactSecrets(command));
                        AppLog.Warning("\tResponse: {0}", response.Failed ? "Failed" : response.PayLoad);

                        return String.Empty;
                    }
                    // The timer starts when the request is built, so the elapsed time includes
                    // queueing and the round trip. Anything over 50 ms is only logged at debug
                    // level and does not fail the query.
                    if (timer.ElapsedMilliseconds > 50)
                    {
                        AppLog.Debug("Performance warning. Response {0} took: {1}", response.Id, timer);
                    }

                    return response.PayLoad;
                }
                // Reached when the client completes with a null response. The caller sees this as
                // a QueryException with NoResponse.
                throw new QueryException(string.Format("Viz Command '{0}' didn't get a reply", command), QueryException.QueryProblem.NoResponse);
            });
        }

        public Task<IVizResponse> StartNewQuery(string command, bool waitForResponse = true)
        {
            return Client.Query(new VizRequest { Request = command, ResponseType = QueryType.Text }, waitForResponse)
            .ContinueWith(t =>
            {
                // Unlike StartNewTextQuery, this returns the raw response with no failure or
                // "ERROR <" check. Callers must inspect Failed and PayLoad themselves.
                if (!waitForResponse)
                    return null;
                if (t.IsCompleted && t.Result != null)
                {
                    return t.Result;
                }
                throw new QueryException(string.Format("Viz Command '{0}' didn't get a reply", command), QueryException.QueryProblem.NoResponse);
            });
        }

        /// <summary>
        /// Gets the icon asynchronously.
        /// </summary>
        /// <param name="path">The object path.</param>
        /// <returns></returns>
        public Task<VizResponse<VizRawIcon>> GetIcon(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // An empty path would send "peak_get_icon " with no object, so it is rejected
                // before any request goes out.
                throw new ArgumentOutOfRangeException("path", "Invalid path argument.");
            }

            VizRequest query = new VizRequest { Request = string.Format("peak_get_icon {0}", path) ,ResponseType = QueryType.Icon};
            // The cast assumes the registered icon parser produced the response. With a different
            // client the cast can throw inside the continuation.
            return Client.Query(query).ContinueWith(t => (VizResponse<VizRawIcon>) t.Result);
        }

        
        /// <summary>
        /// Set the ON AIR state of viz. If not ON AIR, nothing will be rendered.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Task SetOnAir(bool value)
        {
            string request = string.Format("MAIN ON_AIR {0}", value.ToOnOffString());
            // Sent without waiting for a reply. The connect loop checks ON AIR again with GetOnAir
            // instead of relying on this result.
            return StartNewTextQuery(request, false);
        }

        /// <summary>
        /// Get the status of MAIN ON_AIR.
        /// </summary>
        /// <returns> True => viz is rendering</returns>
        public Task<bool> GetOnAir()
        {
            const string Command = "MAIN*ONAIR GET_ONAIR";

            // Only the exact reply "ONAIR" counts as on air. An error reply, which becomes an
            // empty string, reads as off air.
            return StartNewTextQuery(Command).ContinueWith(task => "ONAIR" == task.Result);
        }

        /// <summary>
        /// Gets the aspect.
        /// </summary>
        /// <returns>Aspect</returns>
        /// <exception cref="System.Exception"></exception>
        public Task<double> GetAspect()
        {
            return StartNewTextQuery("MAIN*CONFIGURATION*VIDEO*ASPECT GET").ContinueWith(t =>
            {
                double result;
                // The engine replies in invariant format, for example "1.777778". Parsing with the
                // current culture could misread the decimal point, for example on a German system.
                if (!double.TryParse(t.Result, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    // An empty reply (an engine error) also ends up here, so a failed query faults
                    // the returned task.
                    throw new Exception("Aspect: Could not parse the return value '" + t.Result + "' as a double.");
                }
                return result;
            });
        }

        /// <summary>
        /// Sets the aspect.
        /// </summary>
        /// <param name="aspect">The aspect.</param>
        /// <param name="waitForResponse">if set to <c>true</c> it will wait for the response.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Value can't be NaN or infinity</exception>
        public Task<string> SetAspect(double aspect, bool waitForResponse = false)
        {
            // NaN and infinity cannot be formatted as numbers the engine would accept, so they are
            // rejected before sending.
            if (double.IsNaN(aspect) || double.IsInfinity(aspect))
            {
                throw new ArgumentException("Value can't be NaN or infinity", "aspect");
            }

            // Invariant formatting keeps "." as the decimal separator whatever the machine's
            // culture is.
            string request = string.Format("MAIN*CONFIGURATION*VIDEO*ASPECT SET {0}", aspect.ToString(CultureInfo.InvariantCulture));
            return StartNewTextQuery(request, waitForResponse);
        }

        /// <summary>
        /// Sets the user aspect of a scene.
        /// </summary>
        /// <param name="scene">The scene.</param>
        /// <param name="aspect">The aspect.</param>
        /// <param name="waitForResponse">if set to <c>true</c> [wait for response].</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Value can't be NaN or infinity</exception>
        public Task<string> SetSceneUserAspect(string scene, double aspect, bool waitForResponse = false)
        {
            if (double.IsNaN(aspect) || double.IsInfinity(aspect))
            {
                throw new ArgumentException("Value can't be NaN or infinity", "aspect");
            }
            string scenePath = scene.GetPoolObjectPath();
            // The camera must be switched to ASPECT_USER before USER_ASPECT is set. The second
            // command is sent only inside the continuation, after the first one has completed.
            return StartNewTextQuery(("SCENE*" + scenePath) + "*CAMERA_ASPECT SET ASPECT_USER", waitForResponse).ContinueWith(t =>
            {
                var userAspectTask = StartNewTextQuery(("SCENE*" + scenePath) + "*USER_ASPECT SET " + aspect.ToString(CultureInfo.InvariantCulture), waitForResponse);
                if (waitForResponse)
                {
                    // Blocks the continuation thread until the second command is answered. Without
                    // waiting, its result is dropped.
                    return userAspectTask.Result;
                }
                return string.Empty;
            });
        }

        /// <summary>
        /// Gets the encoding from engine.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public Task<Encoding> GetEncoding()
        {
            return StartNewTextQuery(string.Format("MAIN*CONFIGURATION*FONT_CODE GET"))
                .ContinueWith(t => VizFontCodeToEncoding(t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Sets the encoding of the engine.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        public Task SetEncoding(Encoding encoding)
        {
            return StartNewTextQuery(string.Format("MAIN*CONFIGURATION*FONT_CODE SET {0}", EncodingToVizFontCode(encoding)));
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="waitForResponse">if set to <c>true</c> [wait for response].</param>
        /// <returns></returns>
        public Task<string> SaveConfiguration(bool waitForResponse = false)
        {
            return StartNewTextQuery("MAIN*CONFIGURATION SAVE", waitForResponse);
        }

        /// <summary>
        /// Shows the commands by enabling/disabling command logging
        /// </summary>
        /// <param name="value">if set to <c>true</c> it wil enable command logging.</param>
        /// <returns></returns>
        public Task ShowCommands(bool value)
        {
            string command = string.Format("MAIN SHOW_COMMANDS {0}", value.ToOnOffString());
            return StartNewTextQuery(command);
        }

        /// <summary>
        /// Switches to external mode.
        /// </summary>
        /// <returns></returns>
        public Task SwitchExternal()
        {
            return StartNewTextQuery("MAIN SWITCH_EXTERNAL");
        }

        /// <summary>
        /// Gets a value indicating whether this node is a "standard PC" (not viz hardware).
        /// </summary>
        /// <returns></returns>
        public Task<bool> GetIsStandardPc()
        {
            return StartNewTextQuery(string.Format("MAIN*HARDWARE*VIDEO_OUTPUT GET")).ContinueWith(task => "VIDEO_HARDWARE_NONE" == task.Result);
        }

        /// <summary>
        /// Determines the current video mode.
        /// </summary>
        /// <param name="resolveUserDefined">
        /// Determine if we need an extra query to determine the actual value when
        /// video mode is user defined.
        /// </param>
        /// <returns>Viz mode</returns>
        public Task<VideoMode> GetVideoMode(bool resolveUserDefined = false)
        {
            return StartNewTextQuery(string.Format("MAIN*CONFIGURATION*VIDEO*OUTPUT GET"))
                .ContinueWith(task =>
            {
                var videoMode = task.Result;
                // With resolveUserDefined off, "USER_DEFINED" is passed to GetVideoMode as it is.
                if (resolveUserDefined && string.Equals("USER_DEFINED", videoMode, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A second, blocking query runs inside the continuation. The user-defined text
                    // is parsed by its own method.
                    videoMode = GetUserDefinedVideoMode().Result;

                    return VideoMode.GetVideoModeFromUserDefinition(videoMode);
                }

                return VideoMode.GetVideoMode(videoMode);
            });
        }

        /// <summary>
        /// Gets the user defined video mode.
        /// </summary>
        /// <returns></returns>
        public Task<string> GetUserDefinedVideoMode()
        {
            return StartNewTextQuery(string.Format("MAIN*CONFIGURATION*VIDEO*USER_DEFINED GET"));
        }
        
        /// <summary>
        /// Gets a value indicating whether this node is logged into a data base.
        /// </summary>
        /// <returns></returns>
        public Task<bool> GetIsLoggedIn()
        {
            return GetLoginData().ContinueWith(task => task.Result.IsLoggedIn);
        }

        /// <summary>
        /// Gets the detail its associated with a node *without* group info.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public Task<IVizDetail> GetDetail(string path)
        {
            return GetDetail(path, false);
        }

        /// <summary>
        /// Gets the detail its associated with a node *with* group info
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public Task<IVizDetail> GetGroupsDetail(string path)
        {
            return GetDetail(path, true);
        }

        /// <summary>
        /// Gets the login data.
        /// </summary>
        /// <returns></returns>
        public Task<LoginData> GetLoginData()
        {
            return StartNewTextQuery("DATABASE STATUS")
                .ContinueWith(task =>
            {
                var data = new LoginData();
                data.ParseStatusResponse(task.Result);
                return data;
            });
        }

        /// <summary>
        /// Gets a value indicating whether this instance is autologin enabled..
        /// </summary>
        /// <returns></returns>
        public Task<bool> GetAutoLogin()
        {
            return StartNewTextQuery("MAIN*CONFIGURATION*DATABASE*AUTOLOGIN GET")
                .ContinueWith(task => "0" != task.Result);
        }

        /// <summary>
        /// Sets the auto login state.
        /// </summary>
        /// <param name="autoLogin">If set to <c>true</c> autologin will be enabled.</param>
        /// <returns></returns>
        public Task SetAutoLogin(bool autoLogin)
        {
            var cmd = string.Format("MAIN*CONFIGURATION*DATABASE*AUTOLOGIN SET {0}", autoLogin.ToOnOffString());
            return StartNewTextQuery(cmd);
        }

        /// <summary>
        /// Logs into a database with the specified login data.
        /// </summary>
        /// <param name="data">The login data.</param>
        /// <returns></returns>
        public Task<LoginResponse> Login(LoginData data)
        {
            return Login(data.User, data.Password, data.Database, data.Host, data.Port);
        }

        /// <summary>
        /// Logs into a database.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">Login password.</param>
        /// <param name="hubname">DB Server hub name. First approach is by IP.</param>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <returns></returns>
        public Task<LoginResponse> Login(string user, string password, string hubname, string host, int port)
        {
            // Version is set only by InterrogateVizVitals, so it is null when connecting with
            // initialisation turned off.
            if (Client.State.Version != null)
            {
                if (Client.State.Version.Version.Major < 3)
                {
                    // Engines older than version 3 do not require login.
                    return Task.Factory.StartNew(() => LoginResponse.Success);
                }
            }

            return GetAutoLogin().ContinueWith(autoLogin =>
            {
                // When the engine logs in by itself, no credentials are sent, but listeners are
                // still told the node is logged in.
                if (autoLogin.Result)
                {
                    OnLogInChanged(true);
                    return LoginResponse.AutoLogin;
                }
                // The credentials form the command text; the raw reply is read here and nothing is logged.
                var cmd = string.Format("DATABASE CONNECT {0}:{1} {2} {3} {4}", user, password, hubname, host, port);
                // The engine confirms a connect with an empty reply. A failed reply or any
                // non-empty payload, an "ERROR <" reply among them, means the login failed.
                bool loggedIn = IsEmptyReply(StartNewQuery(cmd).Result);
                OnLogInChanged(loggedIn);
                if (!loggedIn)
                {
                    return LoginResponse.Failed;
                }

                return LoginResponse.Success;
            });
        }

        /// <summary>
        /// Logs out of the engine.
        /// </summary>
        /// <returns></returns>
        public Task<bool> Logout()
        {
            return StartNewQuery("DATABASE DISCONNECT")
                .ContinueWith(t => IsEmptyReply(t.Result));
        }

        private static bool IsEmptyReply(IVizResponse response)
        {
            return !response.Failed && String.IsNullOrEmpty(((VizResponse<string>)response).PayLoad);
        }
        /// <summary>
        /// Gets the License Product DaysRemaining.
        /// </summary>
        /// <returns></returns>
        public Task<VizLicenseInfo> GetLicenseProductDaysRemaining()
        {
            return GetLicense("KEY GET DATE1");
        }
        /// <summary>
        /// Gets the License Feature DaysRemaining.
        /// </summary>
        /// <returns></returns>
        public Task<VizLicenseInfo> GetLicenseFeatureDaysRemaining()
        {
            return GetLicense("KEY GET DATE2");
        }
        /// <summary>
        /// Creates the editor renderer.
        /// </summary>
        /// <returns>The editor renderer.</returns>
        public Task<VizEngineRenderer> CreateEditorRenderer()
        {
            // The engine's reply becomes the renderer id used as the command prefix. An empty
            // reply still creates a renderer with an empty id.
            return StartNewTextQuery("EDITOR CREATE RENDERER").ContinueWith(task => new VizEngineRenderer { RendererId = task.Result, Commander = this });
        }

        /// <summary>
        /// Gets the director data.
        /// </summary>
        /// <param name="path">The scene path.</param>
        /// <param name="loadKeyframes"></param>
        /// <returns>The scene director data.</returns>
        public Task<IList<VizDirectorData>> GetDirectorData(string path, bool loadKeyframes = true)
        {
            // The path is used exactly as given, including any pool prefix the caller supplies.
            return StartNewTextQuery(path + "*STAGE*ANIMATION GET_DIRECTOR_DATA")
                .ContinueWith(task =>
            {
                IList<VizDirectorData> directors = VizDirectorData.ParseDirectors(task.Result).ToList();

                if (loadKeyframes)
                {
                    foreach (var director in directors)
                    {
                        // Each director loads its keyframes through this commander, one after
                        // another in the same continuation thread.
                        director.LoadKeyframes(this);
                    }
                }
                return directors;
            });
        }
       
        /// <summary>
        /// Gets the raw data associated with an object. I.e. VIZ*1234*DATA
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Task<string> GetRawData(long id)
        {
            return StartNewTextQuery(string.Format("#{0}*DATA GET", id));
        }

        #region Unsupported methods
        /// <summary>
        /// Shows a scene through the transition logic toggle of its layer.
        /// </summary>
        /// <param name="sceneInfo">The scene info.</param>
        /// <param name="fieldValues">The field values.</param>
        /// <param name="setBackgroundScene">if set to <c>true</c> the background scene is set first.</param>
        /// <param name="stillImagePreview">if set to <c>true</c> the scene is switched without animation.</param>
        /// <returns></returns>
        public Task ShowTransitionLogicScene(ISceneInfo sceneInfo, IDictionary<string, string> fieldValues, bool setBackgroundScene = true, bool stillImagePreview = true)
        {
            var layer = sceneInfo.LayerName;
            // Set the background scene - Concurrently
            Task task = Task.Factory.StartNew(() => { });
            if (setBackgroundScene)
            {
                task = Renderer.SetObject("SCENE*" + sceneInfo.BackgroundScenePath.GetPoolObjectPath());
                // This continuation returns whatever ShowPosition returns, without unwrapping it.
                // The next step is queued when the call returns, not when its inner work finishes.
                task = task.ContinueWith(p => Renderer.ShowPosition("$O"));
            }
            // Set the Other scene - Concurrently
            var scenePath = sceneInfo.ScenePath.GetPoolObjectPath();
            var toggleLoc = Renderer.RendererId + "*TREE*$" + layer + "*FUNCTION*Toggle";
            var toggleQuery = toggleLoc + "*object SET GEOM*";
            toggleQuery += scenePath;
            var toggleReset = toggleLoc + "*reset_current INVOKE";
            // Each step runs only after the previous continuation has run, which keeps the
            // commands in order. Reset comes before the new object is assigned to the toggle.
            task = task.ContinueWith(p => StartNewTextQuery(toggleReset, false));
            task = task.ContinueWith(p => StartNewTextQuery(toggleQuery, false));

            // Example: layer "MAIN" and location "1" give
            // "RENDERER*TREE*$MAIN$other1*FUNCTION*ControlObject*in ".
            var setQueryString = Renderer.RendererId + "*TREE*$" + layer + "$other" + sceneInfo.Location + "*FUNCTION*ControlObject*in ";
            // The field values are turned into command text first, and that text is appended to
            // the ControlObject target.
            task = task.ContinueWith(p => Renderer.AssignValuesToControlObjectCommand(fieldValues)).ContinueWith(p2 => StartNewTextQuery(setQueryString + p2.Result, false));

            // Update still image - If required - Concurrently
            if (!stillImagePreview)
            {
                // The animated path plays the toggle out, redraws, then switches in, in that
                // order.
                task = task.ContinueWith(p => StartNewTextQuery(toggleLoc + "*out INVOKE", false));
                task = task.ContinueWith(p => Renderer.Redraw());
                task = task.ContinueWith(p => StartNewTextQuery(toggleLoc + "*switch_in INVOKE", false));
            }
            else
            {
                task = task.ContinueWith(p => StartNewTextQuery(toggleLoc + "*switch_no_anim INVOKE", false));
            }
            // Move to "JUMP to" position if it exists - Concurrently
            if (stillImagePreview || sceneInfo.HasJumpToTag)
            {
                task = task.ContinueWith(p => StartNewTextQuery(toggleLoc + "*director_command SET SHOW $" + sceneInfo.JumpToTag, false));
                task = task.ContinueWith(p => StartNewTextQuery(toggleLoc + "*director_current INVOKE", false));
            }
            // Set scene in correct state - Concurrently
            task = task.ContinueWith(p => StartNewTextQuery(Renderer.RendererId + "*STAGE*DIRECTOR*" + layer + " SHOW $" + sceneInfo.State, false));

            return task;
        }

        /// <summary>
        /// Determines if the active scenes have any control object.
        /// </summary>
        /// <returns></returns>
        public Task<bool> HasControlObject()
        {
            return StartNewTextQuery(string.Format("BUILT_IN*FUNCTION*ControlObject*PARAMETER GET")).ContinueWith(t =>
                                                                            	{
                                                                            		// A non-empty parameter list means at least one
                                                                            		// active scene has a control object. An error reply
                                                                            		// reads as none.
                                                                            		return !String.IsNullOrEmpty(t.Result);
                                                                            	});
        }

        /// <summary>
        /// Clips the status queries are handled through the broadcaster as they are sent from viz
        /// </summary>
        /// <returns></returns>
        /// 
        public ClipStatusListener StartClipStatusListener()
        {            
            var listener = new ClipStatusListener();
            // The listener is started before the engine is registered with it, so it is already
            // listening when feedback starts to arrive.
            listener.Start();
            
            // The commands are fire-and-forget, so the listener is returned before the engine
            // confirms them. Registration failures are only logged.
            StartNewTextQuery("FEEDBACK*CLIENT ADD " + listener.ListeningEndPointString, false);
            StartNewTextQuery("FEEDBACK*COMMAND ADD " + listener.ListeningEndPointString + " CLIPSTATUS", false);
            StartNewTextQuery("FEEDBACK*COMMAND ADD " + listener.ListeningEndPointString + " CLIPLOADED", false);

            return listener;
        }

        public void StopClipStatusListener(ClipStatusListener listener)
        {
            // Removal runs in the reverse order of registration, and the listener is stopped last.
            StartNewTextQuery("FEEDBACK*COMMAND REMOVE " + listener.ListeningEndPointString + " CLIPLOADED", false);
            StartNewTextQuery("FEEDBACK*COMMAND REMOVE " + listener.ListeningEndPointString + " CLIPSTATUS", false);
            StartNewTextQuery("FEEDBACK*CLIENT REMOVE " + listener.ListeningEndPointString, false);
            
            listener.Stop();
        }
        /// <summary>
        /// Exits the engine.
        /// </summary>
        /// <returns></returns>
        protected Task<string> Exit()
        {
            return StartNewTextQuery("MAIN EXIT");
        }        

        /// <summary>
        /// Called when log in state has changed.
        /// </summary>
        /// <param name="loggedIn"></param>
        protected virtual void OnLogInChanged(bool loggedIn)
        {
            
        }

        #endregion

        #region private stuff
        private static bool IsErrorResponse(string response)
        {
            // Only a leading "ERROR <", in any letter case, marks an error. A null response would
            // throw here.
            return response.StartsWith("ERROR <", StringComparison.OrdinalIgnoreCase);
        }

        private static string RedactSecrets(string command)
        {
            const string LoginCommand = "DATABASE CONNECT";
            // Login commands carry the user name and password in plain text. Anything starting
            // with "DATABASE CONNECT", in any letter case, is shortened before it reaches the
            // warning log. A null command passes through unchanged.
            if (command != null && command.StartsWith(LoginCommand, StringComparison.OrdinalIgnoreCase))
            {
                return LoginCommand + " ***";
            }
            return command;
        }

        private static Encoding VizFontCodeToEncoding(string fontCode)
        {
            switch (fontCode)
            {
                case "UTF_8":
                    return Encoding.UTF8;
                case "DEFAULT":
                    return Encoding.Default;
                case "JIS":
                    return Encoding.GetEncoding("iso-2022-jp");
                case "SJIS":
                    return Encoding.GetEncoding("Shift-JIS");
                case "EUC":
                    return Encoding.GetEncoding("EUC-JP");
                case "UNICODE":
                    return Encoding.Unicode;
                default:
                    // An empty reply from a failed query also lands here.
                    throw new Exception("Unknown viz font code.");
            }
        }

        private static string EncodingToVizFontCode(Encoding encoding)
        {
            // Compared by reference against the two static instances only. A separately created
            // UTF-8 encoding object throws even though the engine supports it.
            if (encoding == Encoding.UTF8)
            {
                return "UTF_8";
            }
            else if (encoding == Encoding.Default)
            {
                return "DEFAULT";
            }
            throw new Exception("Unsupported text encoding : " + encoding);
        }

        private void InterrogateVizVitals()
        {
            // The internal constructor can turn this off, and then a connect never changes the ON
            // AIR state.
            if (initialize && Client.Connected)
            {
                // Blocks the connecting thread until the engine reports ON AIR, re-sending the ON
                // AIR command every 100 ms. There is no retry limit, so an engine that never
                // reaches ON AIR keeps this loop running.
                while (!GetOnAir().Result)
                {
                    AppLog.Info("Viz is not ON AIR, so setting ON AIR and wait until it is ON AIR.");
                    SetOnAir(true);
                    Thread.Sleep(100);
                }
                // Version and aspect are requested at the same time and both are awaited before
                // returning. Callers can then rely on Client.State.Version and Client.State.Aspect
                // being filled in after a connect.
                Task<IVizVersion> vtask = GetVersion().ContinueWith(vt => Client.State.Version = new VizVersion(vt.Result));
                Task<double> atask = GetAspect().ContinueWith(at => Client.State.Aspect = at.Result);
                Task.WaitAll(vtask, atask);
            }
            else
            {
                // A null version tells Login that the engine version is unknown, so it skips the
                // pre-version-3 shortcut and always goes through the auto-login check.
                Client.State.Version = null;
            }
        }

        /// <summary>
        /// Requests a value and tries to parse it.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        private Task<VizLicenseInfo> GetLicense(string command)
        {
            return StartNewQuery(command).ContinueWith(task =>
                                                                    {
                                                                        int value;
                                                                        var response = task.Result as VizResponse<string>;
                                                                        // Failure markers are only looked for in failed or
                                                                        // error replies. Anything else falls through to a
                                                                        // plain day count.
                                                                        if (response.Failed || IsErrorResponse(response.PayLoad))
                                                                        {
                                                                            // A failed response whose payload contains neither
                                                                            // marker still reaches the integer parse below.
                                                                            if (response.PayLoad.Contains("Invalid License"))
                                                                            {
                                                                                return new VizLicenseInfo(VizLicenseState.Invalid);
                                                                            }

                                                                            if (response.PayLoad.Contains("License has Expired"))
                                                                            {
                                                                                return new VizLicenseInfo(VizLicenseState.Expired);
                                                                            }
                                                                        }

                                                                        // Uses the current culture. A numeric reply such as
                                                                        // "30" becomes the remaining days.
                                                                        if (int.TryParse(response.PayLoad, out value))
                                                                        {
                                                                            return new VizLicenseInfo(value);
                                                                        }

                                                                        AppLog.Warning("Unable to get license information.");
                                                                        // Any reply that is neither a known error nor an
                                                                        // integer becomes Unknown instead of faulting the
                                                                        // task.
                                                                        return new VizLicenseInfo(VizLicenseState.Unknown);
                                                                    });
        }

        /// <summary>
        /// Gets the detail of a pool object,
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="groups">if set to <c>true</c> the detail response will include the 'owner groups' of all included nodes</param>
        /// <returns></returns>
        private Task<IVizDetail> GetDetail(string path, bool groups)
        {
            // Example: "SCENE*news/top" becomes "SCENE*news/top GET_DETAIL", assuming the pool
            // name and object path split the path at the first "*".
            return StartNewQuery(string.Format("{0}*{1} {2}", path.GetPoolName(), path.GetPoolObjectPath(), groups ? "GET_GROUPS_DETAIL" : "GET_DETAIL")).ContinueWith(t =>
                                                                                                                           	{
                                                                                                                                        // StartNewQuery does no error handling, so error
                                                                                                                                        // replies are checked here and mapped to an empty
                                                                                                                                        // detail instead of a fault.
                                                                                                                                        var response = ((VizResponse<string>) t.Result).PayLoad;
                                                                                                                           		if(IsErrorResponse(response))
                                                                                                                           		{
                                                                                                                                           AppLog.Warning("GetDetail returned an error from viz: " + response);
                                                                                                                           			return VizDetail.Empty;
                                                                                                                                        }
                                                                                                                           		return VizDetail.ParseText(response, path);
                                                                                                                           	});
        }
        #endregion
    }
}
