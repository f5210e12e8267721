/*
 * Drives an engine process on the local machine and tracks its preview state, raising a change
 * event only when the state actually differs. Connect starts the process if it is not running and
 * connects to localhost port 6100, then sets Running or WaitForLogIn from the login check; later
 * login changes switch between those two states. RestartViz moves to Restarting, asks the engine
 * to exit, stops the process and reconnects on a pool thread. The process's running-changed event
 * sets Stopped whenever it stops.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Utilities.Logging;

namespace Selroto.FenleRio
{
    public class VizCommanderLocal : VizCommander
    {
        private VizEngineProcess vizEngineProcess;

        public VizCommanderLocal()
        {
            VizPreviewState = LocalVizPreviewState.Stopped;
            VizEngineProcess = new VizEngineProcess();
        }

        private LocalVizPreviewState localVizPreviewState;

        public event Action<VizCommanderLocal, LocalVizPreviewState> VizPreviewStateChanged;

        public VizEngineProcess VizEngineProcess
        {
            get { return vizEngineProcess; }
            set
            {
                if (vizEngineProcess != null)
                {
                    vizEngineProcess.IsRunningChanged -= VizEngineProcess_IsRunningChanged;
                }
                vizEngineProcess = value;

                // Runs the handler once right away so the state matches the new process at once;
                // the old process is unsubscribed first so its later events can no longer change
                // the state.
                VizEngineProcess_IsRunningChanged(vizEngineProcess, EventArgs.Empty);

                if (vizEngineProcess != null)
                {
                    vizEngineProcess.IsRunningChanged += VizEngineProcess_IsRunningChanged;
                }
            }
        }

        public LocalVizPreviewState VizPreviewState
        {
            get { return localVizPreviewState; }
            private set
            {
                if (value != localVizPreviewState)
                {
                    localVizPreviewState = value;
                    if (VizPreviewStateChanged != null)
                    {
                        // With a dispatcher, the event is queued and handlers run later on that
                        // dispatcher's thread; without one, they run synchronously on the thread
                        // that set the state.
                        if (Dispatcher != null)
                        {
                            Dispatcher.BeginInvoke(VizPreviewStateChanged, this, localVizPreviewState);
                        }
                        else
                        {
                            VizPreviewStateChanged(this, localVizPreviewState);
                        }
                    }
                }
            }
        }

        public Task<LocalVizPreviewState> Connect(CancellationToken token = new CancellationToken(), TaskCreationOptions options = TaskCreationOptions.None)
        {
            var task = new Task<LocalVizPreviewState>(() =>
            {
                if (!vizEngineProcess.IsRunning)
                {
                    vizEngineProcess.Start();
                }
                if (!vizEngineProcess.IsRunning)
                {
                    VizPreviewState = LocalVizPreviewState.Stopped;
                    throw new Exception("Could not start local viz process for some reason.");
                }
                var connectTask = Connect("localhost", 6100);
                // Blocks the worker thread until the connection finishes; cancelling the token
                // ends the wait with an OperationCanceledException.
                connectTask.Wait(token);
                if (connectTask.Status == TaskStatus.RanToCompletion)
                {
                    SwitchExternal();
                    if (GetIsLoggedIn().Result)
                    {
                        VizPreviewState = LocalVizPreviewState.Running;
                    }
                    else
                    {
                        VizPreviewState = LocalVizPreviewState.WaitForLogIn;
                    }
                }
                else
                {
                    throw new Exception("Could not connect to the local viz process for some reason.");
                }
                return VizPreviewState;
            }, token, options);
            task.Start();
            return task;
        }

        public void RestartViz()
        {
            // Prevents overlapping restarts; the state leaves Restarting only once the reconnect
            // sets it or the process stops.
            if (VizPreviewState == LocalVizPreviewState.Restarting)
            {
                return;
            }
            VizPreviewState = LocalVizPreviewState.Restarting;
            Action restartAction = () =>
            {
                ManualResetEvent processResponded = new ManualResetEvent(false);
                Exit();
                // Set only when the engine has exited, so a hung engine is killed.
                if (vizEngineProcess.WaitForExit(1000))
                    processResponded.Set();
                // If the exit was not seen within the first second, this waits one more second
                // before asking for a kill, so a hung engine is killed after about two seconds.
                bool killNeeded = !processResponded.WaitOne(1000);
                if (killNeeded)
                {
                    AppLog.Warning("Timeout waiting for response from viz. Killing it...");
                }
                vizEngineProcess.Stop(killNeeded);
                // The returned task is not awaited; its body sets the final state or faults.
                Connect();
            };
            // Runs the restart on a thread pool thread, with EndInvoke as the callback that
            // completes the asynchronous call.
            restartAction.BeginInvoke(restartAction.EndInvoke, this);
        }

        protected override void OnLogInChanged(bool isLoggedIn)
        {
            if (isLoggedIn)
            {
                VizPreviewState = LocalVizPreviewState.Running;
            }
            else
            {
                VizPreviewState = LocalVizPreviewState.WaitForLogIn;
            }
        }

        /// <summary>
        /// Only the stopped transition is handled here; Running and WaitForLogIn are set by Connect
        /// and by login changes.
        /// </summary>
        private void VizEngineProcess_IsRunningChanged(object sender, EventArgs e)
        {
            if (!vizEngineProcess.IsRunning)
            {
                VizPreviewState = LocalVizPreviewState.Stopped;
            }
        }
    }
}
