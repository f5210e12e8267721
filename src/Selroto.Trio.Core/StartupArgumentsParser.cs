using System;
using System.Collections.Generic;
using Selroto.Mse;
using Selroto.FenleRio;

namespace Selroto.Trio.Core
{
    /// <summary>
    /// Represents the command line arguments passed on Trio startup.
    /// </summary>
    public class StartupArguments
    {
        /// <summary>
        /// Defaults applied by the constructor and by the ExternalVizPreviewSettings getter when an
        /// option is missing or incomplete.
        /// </summary>
        internal const string DefaultMediaSequencerHost = "localhost";
        internal const int DefaultLogLevel = 5;
        internal const int DefaultScriptLogLevel = -1;
        internal const int DefaultVizPreviewPort = 6100;
        internal const int DefaultVizPreviewPortNle = 50008;
        internal const string DefaultExternalVizProtocol = "raw";
        internal const int DefaultForceGpuCount = -1;
        internal const int DefaultLocalProgramChannelPort = 6800;
        internal const int DefaultVizConsoleDelaySeconds = 60;
        internal const int DefaultVizStartupTimeoutMilliSeconds = 30000;
        internal const string DefaultThemeName = "Selroto.Delphi";

        private string customWindowTitle;
        private VizPreviewSettings externalVizPreviewSettings;

        /// <summary>
        /// Default values are set in this constructor.
        /// </summary>
        internal StartupArguments()
        {
            MediaSequencerHost = DefaultMediaSequencerHost;
            LogLevel = DefaultLogLevel;
            ScriptLogLevel = DefaultScriptLogLevel;
            // The user settings name defaults to this machine's name unless -usersetting is given.
            UserSettingsName = Environment.MachineName;
            ForceGpuCount = DefaultForceGpuCount;
            LocalProgramChannelPort = DefaultLocalProgramChannelPort;
            VizConsoleDelaySeconds = DefaultVizConsoleDelaySeconds;
            VizStartupTimeoutMilliseconds = DefaultVizStartupTimeoutMilliSeconds;
            ThemeName = DefaultThemeName;
            // Errors are shown unless -noerrors is passed; no option turns them back on.
            ShowErrors = true;
        }

        /// <summary>
        /// Gets a value indicating whether Trio should initiate in control mode.
        /// <para>
        /// If this flag is set, Trio should not attempt to preload any shows or open export/import dialogs.
        /// </para>
        /// <para>Passed as <c>-control</c></para>
        /// </summary>
        public bool Control { get; internal set; }

        /// <summary>
        /// Gets the host to use for the media sequencer.
        /// <para>Passed as the first parameter if it doesn't start with a <c>-</c>, otherwise
        /// <c>-mse example.com</c>.</para>
        /// </summary>
        public string MediaSequencerHost { get; internal set; }

        /// <summary>
        /// Gets the log level for the tool.
        /// <para>Passed as <c>-loglevel 3</c>.</para>
        /// </summary>
        public int LogLevel { get; internal set; }

        /// <summary>
        /// Gets the log level for external scripts.
        /// <para>Passed as <c>-scriptloglevel 3</c>.</para>
        /// </summary>
        public int ScriptLogLevel { get; internal set; }

        /// <summary>
        /// Gets the settings for connecting to Viz Artist Preview.
        /// <para>
        /// Passed as <c>-vizpreview 127.0.0.1:6100[:raw]</c>
        /// </para>
        /// </summary>
        public VizPreviewSettings ExternalVizPreviewSettings
        {
            get
            {
                if (externalVizPreviewSettings != null)
                {
                    // A port of zero or less means none was given or it did not parse, so it falls
                    // back per mode: 50008 in NLE mode, otherwise 6100. The fill-in happens on
                    // read, so NleMode is used as it is at that time.
                    if (externalVizPreviewSettings.Port <= 0)
                    {
                        // This writes into the stored settings object, so the first read fixes the
                        // port for every later read.
                        externalVizPreviewSettings.Port = NleMode
                            ? DefaultVizPreviewPortNle
                            : DefaultVizPreviewPort;
                    }
                    if (string.IsNullOrEmpty(externalVizPreviewSettings.Protocol))
                    {
                        externalVizPreviewSettings.Protocol = DefaultExternalVizProtocol;
                    }
                }

                return externalVizPreviewSettings;
            }
            internal set { externalVizPreviewSettings = value; }
        }

        /// <summary>
        /// Gets the path of the log file.
        /// <para>
        /// Passed as <c>-logfile-path file.log</c>.
        /// </para>
        /// </summary>
        public string LogFilePath { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether to hide the version information.
        /// <para>
        /// Passed as <c>-hideversion</c>.
        /// </para>
        /// </summary>
        public bool HideVersion { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether Trio will connect to Viz 2 as Trio otherwise old Viz 1.
        /// <para>
        /// Passed as <c>-viz2</c>.
        /// </para>
        /// </summary>
        public bool Viz2 { get; internal set; }

        /// <summary>
        /// Gets the settings for the Viz Asset Manager DB connection.
        /// <para> Passed as <c>-vizdb [nameserver[:database[:username[:password]]]]</c>.</para>
        /// </summary>
        public VizDbSettings VizDb { get; internal set; }

        /// <summary>
        /// Gets the user settings name.
        /// <para>
        /// Passed as <c>-usersetting [username]</c>
        /// </para>
        /// </summary>
        public string UserSettingsName { get; internal set; }

        /// <summary>
        /// Gets the name of the macro file to run.
        /// <para>Passed as <c>-macro file.tvm</c>.</para>
        /// </summary>
        public string MacroFileName { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether Trio should start in NLE mode.
        /// <para>
        /// Passed as <c>-nle-mode</c>.
        /// </para>
        /// </summary>
        public bool NleMode { get; internal set; }

        /// <summary>
        /// Gets the path of the show that will be loaded upon startup.
        /// </summary>
        public string StartupShowPath { get; internal set; }

        /// <summary>
        /// Gets the command line input for Viz Params UX.
        /// </summary>
        public string VizParams { get; internal set; }

        /// <summary>
        /// Gets the custom title for the window.
        /// <para/> Passed as <c>-t TITLE</c>.
        /// </summary>
        /// <value>The custom window title.</value>
        public string CustomWindowTitle
        {
            get
            {
                // The %h replacement is written back to the field, so the host is fixed at the
                // first read. A later change to MediaSequencerHost does not change the title.
                // Example: "Trio %h" with host "mse1" becomes "Trio mse1".
                if (!string.IsNullOrEmpty(customWindowTitle) && customWindowTitle.Contains("%h"))
                {
                    customWindowTitle = customWindowTitle.Replace("%h", MediaSequencerHost);
                }
                return customWindowTitle;
            }
            internal set { customWindowTitle = value; }
        }

        /// <summary>
        /// Gets the force_gpu_count.
        /// <para> Passed as <c>-force_gpu_count 2</c>.</para>
        /// </summary>
        public int ForceGpuCount { get; internal set; }

        /// <summary>
        /// Gets the local program channel port for local MSE.
        /// <para/> Passed as <c>-local_program_channel_port 6800</c>.
        /// </summary>
        public int LocalProgramChannelPort { get; internal set; }

        /// <summary>
        /// Gets the Viz Artist console delay seconds.
        /// <para/> Passed as <c>-viz-console-delay 60</c>.
        /// </summary>
        public int VizConsoleDelaySeconds { get; internal set; }

        /// <summary>
        /// Gets the Viz Artist startup timeout milliseconds.
        /// <para/> Passed as <c>-viz-startup-timeout 30000</c>.
        /// </summary>
        public int VizStartupTimeoutMilliseconds { get; internal set; }

        /// <summary>
        /// Gets or sets the Name of the theme (eg. "Selroto.Delphi").
        /// </summary>
        public string ThemeName { get; set; }

        /// <summary>
        /// Gets the UI language code.
        /// </summary>
        public string LanguageCode { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether errors should be shown upon startup (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        public bool ShowErrors { get; internal set; }
    }

    /// <summary>
    /// Represents an error that occured when parsing command line arguments.
    /// </summary>
    public class StartupArgumentParseException : Exception
    {
        public StartupArgumentParseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Parses a command line args collection into a <see cref="StartupArguments"/> collection.
    /// </summary>
    public class StartupArgumentsParser
    {
        /// <summary>
        /// Parses the specified command line args.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns><see cref="StartupArguments"/> containing the parsed values for the collection.</returns>
        public static StartupArguments Parse(string[] args)
        {
            var arguments = new StartupArguments();

            // Null or empty args give the constructor defaults unchanged.
            if (args == null || args.Length == 0)
                return arguments;

            // First argument is normally just the host, so handle it independently
            if (!args[0].StartsWith("-") && !string.IsNullOrEmpty(args[0]))
            {
                arguments.MediaSequencerHost = args[0];
            }

            var actions = CreateArgumentActions();
            for (var i = 0; i < args.Length; i++)
            {
                var com = args[i];
                Action<StartupArguments, string> action;
                // Unknown tokens, including option values and the leading host, are skipped. A
                // value that happens to match a flag name is treated as that flag.
                if (!actions.TryGetValue(com, out action))
                    continue;

                // Every action receives the next token, even flags that ignore it, and the index
                // is not advanced. On the last token the value is null.
                var nextValue = i < args.Length - 1 ? args[i + 1] : null;
                // Later occurrences of the same option overwrite earlier ones, since actions run
                // in order of appearance.
                action(arguments, nextValue);
            }

            return arguments;
        }

        /// <summary>
        /// Creates the collection of argument parsing actions.
        /// </summary>
        /// <returns>A collection of actions to perform depending on the command line argument flag.</returns>
        private static IDictionary<string, Action<StartupArguments, string>> CreateArgumentActions()
        {
            // Keys are matched exactly with the default comparer, so "-Loglevel" is not
            // recognised.
            return new Dictionary<string, Action<StartupArguments, string>>
            {
                {
                    "-mse", (a, s) =>
                    {
                        // Takes the next token without checking it, so "-mse" followed by another
                        // flag or nothing sets the host to that flag or to null.
                        a.MediaSequencerHost = s;
                    }
                },
                {
                    "-control", (a, _) =>
                    {
                        a.Control = true;
                    }
                },
                {
                    "-loglevel", (a, s) => SetIfStringIsInteger(s, i =>
                    {
                        a.LogLevel = i;
                    })
                },
                {
                    "-scriptloglevel", (a, s) => SetIfStringIsInteger(s, i =>
                    {
                        a.ScriptLogLevel = i;
                    })
                },
                {
                    "-vizpreview", ParseVizPreview
                },
                {
                    "-logfile-path", (a, s) =>
                    {
                        a.LogFilePath = s;
                    }
                },
                {
                    "-hideversion", (a, _) =>
                    {
                        a.HideVersion = true;
                    }
                },
                {
                    "-viz2", (a, _) =>
                    {
                        a.Viz2 = true;
                    }
                }, 
                {
                    "-vizdb", ParseVizDb
                },
                {
                    "-macro", (a, s) =>
                    {
                        a.MacroFileName = s;
                    }
                },
                {
                    "-usersetting", (a, s) =>
                    {
                        if (!string.IsNullOrEmpty(s) && !s.StartsWith("-"))
                            a.UserSettingsName = s;
                    }
                },
                {
                    "-nle-mode", (a, _) =>
                    {
                        a.NleMode = true;
                    }
                }, 
                {
                    "-no-nle-mode", (a, _) =>
                    {
                        a.NleMode = false;
                    }
                },
                {
                    "-folder", (a, s) =>
                    {
                        a.StartupShowPath = s;
                    }
                },
                {
                    "-vizparams", (a,s) =>
                    {
                        a.VizParams = s;
                    }
                },
                {
                    "-t", (a, s) =>
                    {
                        a.CustomWindowTitle = s;
                    }
                },
                {
                    "-force_gpu_count", (a, s) => SetIfStringIsInteger(s, i =>
                    {
                        a.ForceGpuCount = i;
                    })
                },
                {
                    "-local_program_channel_port", (a, s) => SetIfStringIsInteger(s, i =>
                    {
                        a.LocalProgramChannelPort = i;
                    })
                },
                {
                    "-viz-console-delay", (a, s) => SetIfStringIsInteger(s, i =>
                    {
                        a.VizConsoleDelaySeconds = i;
                    })
                },
                {
                    "-viz-startup-timeout", (a, s) => SetIfStringIsInteger(s, i =>
                    {
                        a.VizStartupTimeoutMilliseconds = i;
                    })
                },
                {
                    "-theme", (a, s) =>
                    {
                        a.ThemeName = s;
                    }
                },
                {
                    "-lang", (a, s) =>
                    {
                        a.LanguageCode = s;
                    }
                },
                {
                    "-noerrors", (a, _) =>
                    {
                        a.ShowErrors = false;
                    }
                }
            };
        }

        /// <summary>
        /// Executes the specified action with the integer value parsed from the specified string.
        /// </summary>
        private static void SetIfStringIsInteger(string s, Action<int> action)
        {
            int value;
            // Parsing uses the current culture. A failed parse simply skips the action, so the
            // earlier value stays.
            if (int.TryParse(s, out value))
            {
                action(value);
            }
        }

        /// <summary>
        /// Parses the viz preview setting from a string value.
        /// </summary>
        /// <param name="args">The command line arguments to store the Viz preview settings in.</param>
        /// <param name="value">The viz preview colon-delimited info.</param>
        /// <exception cref="StartupArgumentParseException"> No hostname was passed for the -vizpreview parameter.</exception>
        private static void ParseVizPreview(StartupArguments args, string value)
        {
            // This is the only option that throws on a missing value; it comes out of Parse to the
            // caller.
            if (string.IsNullOrEmpty(value))
            {
                throw new StartupArgumentParseException(
                    "No hostname was given for the -vizpreview parameter.");
            }

            var settings = new VizPreviewSettings();
            var arr = value.Split(':');

            settings.Host = arr[0];

            if (arr.Length > 1)
                SetIfStringIsInteger(arr[1], i =>
                {
                    settings.Port = i;
                });

            if (arr.Length > 2)
                settings.Protocol = arr[2];

            args.ExternalVizPreviewSettings = settings;
        }

        /// <summary>
        /// Parses the Viz DB settings from a string value.
        /// </summary>
        /// <param name="args">The command line arguments to store the Viz DB settings in.</param>
        /// <param name="value">The viz DB settings as a colon-delimited string value.</param>
        private static void ParseVizDb(StartupArguments args, string value)
        {
            // A new settings object is assigned even when no value follows, so a bare -vizdb still
            // sets VizDb to a non-null value.
            args.VizDb = new VizDbSettings();

            if (string.IsNullOrEmpty(value))
                return;

            // Fields are taken in order nameserver:database:username:password. A colon in the
            // password splits it, and everything after the fourth field is dropped.
            var arr = value.Split(':');

            if (arr.Length > 0)
                args.VizDb.NameServer = arr[0];

            if (arr.Length > 1)
                args.VizDb.DataBase = arr[1];

            if (arr.Length > 2)
                args.VizDb.UserName = arr[2];

            if (arr.Length > 3)
                args.VizDb.Password = arr[3];
        }
    }
}
