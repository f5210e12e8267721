/*
 * Stores the monitor's window layout, scale, last profile and hidden outputs, and reads and writes
 * them as XML in config.xml under the user's roaming application data folder. Load falls back to
 * the constructor's defaults when the file is missing or cannot be read, and Save reports failures
 * to the error stream instead of throwing. Hidden outputs are kept as flat strings of the form
 * profile/parent/host, so hiding an output, checking it and showing all of a profile's outputs are
 * plain list operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Selroto.Mse.Profile;

namespace TCMonitor
{
    public class TcMonitorSettings
    {
        private static readonly FileInfo ConfigFile = new FileInfo(
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Selroto\TCMonitor\config.xml"
            )
        );

        /// <summary>
        /// These defaults apply on first start or after a failed load: a borderless, maximized
        /// window at scale 1.5 with profile default.
        /// </summary>
        public TcMonitorSettings() {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            WindowLeft = 0;
            WindowTop = 0;
            WindowWidth = 800;
            WindowHeight = 500;
            Scale = 1.5;
            ProfileName = "default";
            HiddenOutputs = new List<string>();
        }

        /// <summary>
        /// The enums are skipped by the serializer and stored as integers through the ordinal
        /// properties below; for example, WindowState.Maximized is written as 2.
        /// </summary>
        [XmlIgnore]
        public WindowStyle WindowStyle { get; set; }

        [XmlElement]
        public int WindowStyleOrdinal {
            get { return (int) WindowStyle; }
            set { WindowStyle = (WindowStyle) value; }
        }

        [XmlIgnore]
        public WindowState WindowState { get; set; }

        [XmlElement]
        public int WindowStateOrdinal {
            get { return (int) WindowState; }
            set { WindowState = (WindowState) value; }
        }

        [XmlElement]
        public double WindowLeft { get; set; }

        [XmlElement]
        public double WindowTop { get; set; }

        [XmlElement]
        public double WindowWidth { get; set; }

        [XmlElement]
        public double WindowHeight { get; set; }

        [XmlElement]
        public double Scale { get; set; }

        [XmlElement]
        public string ProfileName { get; set; }

        [XmlElement]
        public List<string> HiddenOutputs { get; set; }

        /// <summary>
        /// Access and I/O failures, and the InvalidOperationException the XmlSerializer throws for
        /// malformed XML, fall back to defaults.
        /// </summary>
        public static TcMonitorSettings Load() {
            // A missing file gives defaults without any error output.
            if (ConfigFile.Exists) {
                try {
                    using (var stream = ConfigFile.OpenRead()) {
                        return (TcMonitorSettings) new XmlSerializer(typeof (TcMonitorSettings)).Deserialize(stream);
                    }
                }
                catch (UnauthorizedAccessException e) {
                    Console.Error.WriteLine("Access denied for reading file {0}: {1}", ConfigFile, e);
                }
                catch (IOException e) {
                    Console.Error.WriteLine("Failed to read from file {0}: {1}", ConfigFile, e);
                }
                catch (InvalidOperationException e) {
                    Console.Error.WriteLine("Failed to parse file {0}: {1}", ConfigFile, e);
                }
            }
            return new TcMonitorSettings();
        }

        public void Save() {
            try {
                // Creating the folder first lets the first save succeed, and FileMode.Create
                // replaces any earlier file rather than appending to it.
                ConfigFile.Directory.Create();
                using (var stream = ConfigFile.Open(FileMode.Create)) {
                    new XmlSerializer(typeof (TcMonitorSettings)).Serialize(stream, this);
                }
            }
            catch (UnauthorizedAccessException e) {
                Console.Error.WriteLine("Access denied for writing file {0}: {1}", ConfigFile, e);
            }
            catch (IOException e) {
                Console.Error.WriteLine("Failed to write to file {0}: {1}", ConfigFile, e);
            }
        }

        public void HideOutputs(string profileName, IEnumerable<Output> outputs) {
            // Specs are not checked for duplicates; IsHidden needs only one match, and ShowAll
            // removes every match.
            HiddenOutputs.AddRange(outputs.Select(output => GetOutputSpec(profileName, output)));
        }

        public bool IsHidden(string profileName, Output output) {
            return HiddenOutputs.Contains(GetOutputSpec(profileName, output));
        }

        public void ShowAll(string profileName) {
            // The trailing slash limits removal to that profile, so ShowAll("news") removes
            // news/PGM/vizA but keeps news2/PGM/vizA.
            HiddenOutputs.RemoveAll(spec => spec.StartsWith(profileName + "/"));
        }

        private static string GetOutputSpec(string profileName, Output output) {
            // An output with parent PGM and host name vizA under profile news gives news/PGM/vizA.
            return string.Format("{0}/{1}/{2}",
                profileName, output.Parent.Name, output.HostName);
        }
    }
}
