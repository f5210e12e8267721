/*
 * Manages the Viz engine executable as a launched or adopted process. Start resolves the
 * executable path from VizProcessPath or the registry, adopts a running process of the same name
 * through GetRunningProcess or else launches one, and subscribes to its Exited event. Stop,
 * Dispose and the Exited handler release it. The process field is the shared state: Start returns
 * early when it is set, and GetRunningProcess fills it when it is empty. IsRunning re-queries
 * running processes on every read and raises IsRunningChanged when its value flips.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Selroto.Utilities.Logging;

namespace Selroto.FenleRio
{
    /// <summary>
    /// The VizEngineProcess represents the main VizEngine process(viz.exe) running the Viz Engine application.
    /// The VizEngineProcess starts the Viz Engine process if needed or reattaches to an existing Viz Engine process running.
    /// </summary>
    public class VizEngineProcess : IDisposable
    {
        public event EventHandler IsRunningChanged;
        private const string DefaultVizRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\[selroto]\viz3";
        private const string DefaultVizArguments = @"-n -M";
        private Process process;
        private bool isRunning;
        private string vizRegistryPath;
        private string vizProcessPath;

        public virtual bool IsRunning
        {
            get
            {
                // Reading has side effects: GetRunningProcess may adopt and attach a running
                // engine, and the setter may raise IsRunningChanged.
                IsRunning = GetRunningProcess() != null;
                return isRunning;
            }

            private set
            {
                // The event fires only on a change, so repeated reads with the same result raise
                // nothing.
                if (isRunning != value)
                {
                    isRunning = value;
                    if (IsRunningChanged != null)
                    {
                        IsRunningChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The registry path used to find viz.exe 
        /// By default this path will be set to "HKEY_LOCAL_MACHINE\SOFTWARE\[selroto]\viz3"
        /// If the dot net build is for x64, then the registry path will be derived from:
        /// [VizRegistryPath with "SOFTWARE" replaced by: "SOFTWARE" + "\\" + "WOW6432Node"]
        /// </summary>
        public string VizRegistryPath
        {
            get
            {
                // Computed only while the field is empty. A value set from outside is returned
                // unchanged.
                if (string.IsNullOrEmpty(vizRegistryPath))
                {
                    vizRegistryPath = DefaultVizRegistryPath;
                    // IntPtr.Size is 8 in a 64-bit process, which gives
                    // HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\[selroto]\viz3.
                    if (IntPtr.Size == 8)
                    {
                        vizRegistryPath = vizRegistryPath.Replace("SOFTWARE", "SOFTWARE" + @"\" + "WOW6432Node");
                    }
                }

                return vizRegistryPath;
            }

            set { vizRegistryPath = value; }
        }

        /// <summary>
        /// The path to viz.exe, if set to null, the value will be determined from registry.
        /// </summary>
        public string VizProcessPath
        {
            get
            {
                if (string.IsNullOrEmpty(vizProcessPath))
                {
                    try
                    {
                        // Reads the "Path" value. Registry.GetValue returns null when the key is
                        // missing, and a null or empty result leaves the field empty, so the
                        // lookup runs again on the next access.
                        vizProcessPath = Registry.GetValue(VizRegistryPath, "Path", string.Empty) as string;
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error(string.Format("Unable to get registry value for viz engine from: {0}. The message was: {1}", vizRegistryPath, ex.Message));
                    }
                }

                return vizProcessPath;
            }

            set { vizProcessPath = value; }
        }

        public void Dispose()
        {
            // Disposing releases the handle without killing the engine.
            Stop(kill: false);
        }

        public void Start()
        {
            // A tracked process, whether started or adopted, makes Start do nothing.
            if (process != null)
            {
                // already running
                return;
            }

            var path = VizProcessPath;
            if (string.IsNullOrEmpty(path))
            {
                AppLog.Error(string.Format("Viz Engine 3 could not be found in registry: {0}", VizRegistryPath));
                return;
            }

            // GetRunningProcess both finds and adopts an existing engine and attaches the Exited
            // handler itself, so only a newly started process needs AttachToProcess below.
            process = GetRunningProcess();
            if (process == null)
            {
                var startInfo = new ProcessStartInfo(path, DefaultVizArguments);
                startInfo.WorkingDirectory = Path.GetDirectoryName(path);
                startInfo.UseShellExecute = false;
                try
                {
                    process = Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    AppLog.Error(string.Format("Failed to start viz engine process: {0}. The error message was: {1}", path, ex.Message));
                }

                if (process != null)
                {
                    AppLog.Info(string.Format("VizEngine process ({0} {1} : {2}) started...", path, DefaultVizArguments, process.Id));
                }

                // Does nothing when Process.Start failed and process is still null.
                AttachToProcess();
            }

            IsRunning = process != null;
        }

        public void Stop(bool kill)
        {
            if (process == null)
            {
                return;
            }

            // Detached before Kill so that the resulting Exited event does not call Stop again.
            process.Exited -= this.VizProcess_Exited;
            if (kill)
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    AppLog.Exception(ex);
                }
            }

            // Close frees the handle only, so without kill the engine keeps running.
            process.Close();
            process = null;

            IsRunning = false;
        }

        internal bool WaitForExit(int timeout)
        {
            // True when nothing is tracked. Otherwise it waits up to timeout milliseconds.
            return process == null || process.WaitForExit(timeout);
        }

        private void VizProcess_Exited(object sender, EventArgs e)
        {
            // The sender is the exited process. Stop(false) then drops it, and IsRunning turns
            // false, which raises IsRunningChanged.
            var process = sender as Process;
            AppLog.Info(string.Format("VizProcess ({0}) exited with ExitCode {1}", process.Id, process.ExitCode));

            Stop(false);
        }

        /// <summary>
        /// Checks if there is a process matching the VizProcessPath
        /// </summary>
        /// <returns></returns>
        private Process GetRunningProcess()
        {
            // Matches by executable name only, so C:\...\viz.exe looks for processes named viz,
            // and the first one found is taken.
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(VizProcessPath));
            var runningProcess = processes.FirstOrDefault();
            // Adopts it only when nothing is tracked yet, so a tracked process is kept even if
            // another match is listed first.
            if (runningProcess != null && process == null)
            {
                process = runningProcess;
                AppLog.Info(string.Format("Using existing VizEngine process ({0} : {1})...", process.ProcessName, process.Id));
                AttachToProcess();
            }

            return runningProcess;
        }

        private void AttachToProcess()
        {
            if (process != null)
            {
                // Exited is raised only after EnableRaisingEvents is set.
                process.EnableRaisingEvents = true;
                process.Exited += this.VizProcess_Exited;
            }
        }
    }
}
