using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Predicates;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Handler.Model
{
    public class VizHandlerModel : VizAndVideoHandlerBaseModel
    {
        /// <summary>
        /// Represents a single renderer
        /// There may be 1 or 2 renderers per handler.
        /// Disabled renderers are not shown in the UI, so there may be renderers added to this handler that is not visible to the user.
        /// </summary>
        internal class VizRenderer
        {
            [BindName]
            public string Name { get; set; }

            private ObservableCollection<string> _activeContainers = new ObservableCollection<string>();
            [BindChildren(SubPath = "active")]
            public ObservableCollection<string> ActiveContainers
            {
                get => _activeContainers;
                set => _activeContainers = value;
            }
        }

        private string _lastElement;
        private readonly ObservableDictionary<string, VizRenderer> _renderers = new ObservableDictionary<string, VizRenderer>(); // User can only have 1 (or 0) renderers per graphics engine.

        private string _encoding = "UTF-8";

        /// <summary>
        /// Creates a new instance of <see cref="VizHandlerModel"/>
        /// </summary>
        public VizHandlerModel()
        {
            Type = "viz";
        }

        public string Label => Host;

        /// <summary>
        /// param encoding
        /// </summary>
        [BindText(SubPath = "encoding")]
        public string Encoding
        {
            get => _encoding;
            set => Set(ref _encoding, value);
        }

        /// <summary>
        /// Host for this <see cref="VizHandlerModel"/>. Note that this will return an empty string if there are no renderers.
        /// If there are no renderers defined yet, this new value will result in a new renderer being created and added.
        /// <see cref="VizHandlerModel"/>
        /// </summary>
        public override string Host
        {
            get
            {
                // Host is the key of the first renderer in dictionary order, and an empty string
                // when there is none.
                if (_renderers.Count > 0)
                {
                    var enumerator = _renderers.Keys.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        return enumerator.Current;
                    }
                }

                return string.Empty;
            }
            set
            {
                // The old host is read before anything changes, because removing its renderer
                // changes what Host returns.
                var hostName = Host;
                // The view relies on the host name not changing for renderers, so change out the renderers instead.
                if (value != hostName && _renderers.Count > 0 && _renderers.ContainsKey(hostName)) // Remove the entry with the old host name
                {
                    _renderers.Remove(hostName);
                }

                // Setting null or empty removes the current renderer and adds none, which leaves
                // Host empty.
                if (!string.IsNullOrEmpty(value) && !_renderers.ContainsKey(value)) // Add an entry for the new host name if it is not empty.
                {
                    _renderers.Add(value, new VizRenderer { Name = value });
                }

                // Raised on every set, even when the value is unchanged, because the key set may
                // have been altered.
                FirePropertyChanged(nameof(Host));
            }
        }

        /// <summary>
        /// Active containers for this <see cref="VizHandlerModel"/>. Note that this will return null if there are no renderers.
        /// Setting this property when there are no renderers will result in silent no-op.
        /// If there are multiple renderers, only the first renderer in the internal dictionary will have its active containers set.
        /// For the handler with the name "Viz4" connected to "Viz3", the renderer < renderer pgm="1" >*</ renderer >
        /// is the only child to bind to, and this is what this property will return as ActiveContainers.
        /// <see cref="VizHandlerModel"/>
        /// </summary>
        public ICollection<string> ActiveContainers
        {
            get
            {
                var firstRenderer = GetFirstRenderer();
                return firstRenderer?.ActiveContainers;
            }
            set
            {
                var firstRenderer = GetFirstRenderer();
                // With no renderer, the value is ignored and value is never enumerated.
                if (firstRenderer == null) return;

                firstRenderer.ActiveContainers.Clear();
                // Empty names and duplicates are skipped, so each container appears at most once.
                // A null value throws here after the existing containers have already been
                // cleared.
                foreach (string container in value)
                {
                    if (!firstRenderer.ActiveContainers.Contains(container) && container != string.Empty)
                        firstRenderer.ActiveContainers.Add(container);
                }
            }
        }

        /// <summary>
        /// state/last/element
        /// Supported by both Viz Engine 3.7 and MiniMSE2. 
        /// Viz Artist 3.9 and lower also supports this parameter.
        /// If this parameter is read on a Viz Artist with UDP connections this will be the last scene sent through any of the UDP connections.
        /// </summary>
        [BindText(SubPath = "state/last/element")]
        public string LastElement
        {
            get => _lastElement;
            set
            {
                // The description is reset on every set. It is refilled later by an asynchronous
                // request, or stays empty when there is no element.
                Set(ref _lastElement, value);
                LastElementDescription = string.Empty;
                if (!string.IsNullOrEmpty(_lastElement))
                    LoadLastElementDescription();
            }
        }

        public string LastElementDescription { get; private set; }

        /// <summary>
        /// Child path "renderer". Renderer(s) are read only when the handler is fully loaded. <see cref="VizHandlerModel.Renderers"/>
        /// </summary>
        [BindChildren(SubPath = "renderer", ElementFactory = typeof(IsEntry))]
        internal ObservableDictionary<string, VizRenderer> Renderers => _renderers;



        /// <summary>
        /// Calculates <see cref="VizHandlerModel.SystemMemoryUsage"/>.
        /// </summary>
        /// <param name="vizAnswer">The answer from the VizEngine for MEMORY_ADVANCED</param>
        /// <returns>Returns memory usage as a percentage.
        /// 100 means that there is no memory at all available.
        /// 0 is the best possible value - it means that all memory is available.
        /// The value -1 is returned if the answer does not match our regular expression or the math fails. This effectively "disables" this property.
        /// </returns>
        public static int CalculateSystemMemoryUsage(string vizAnswer)
        {
            // Each "{ VIRTUAL <number> <word> ... }" block gives one figure. Group 1 is the number
            // and group 2 is the word, such as TOTAL or FREE.
            Regex virtualMatcher = new Regex(@"\{\s*VIRTUAL\s+([0-9]+)\s+(\S+)[^\}]*\}");
            MatchCollection matchCollection = virtualMatcher.Matches(vizAnswer);

            long systemMemoryFree = -1;
            long systemMemoryTotal = -1;

            foreach (Match match in matchCollection) // Go through all matches found
            {
                // A regex match always has both groups, so this check never skips anything.
                // Entries that are not TOTAL or FREE are ignored further down.
                if (match.Groups.Count < 3) // E.g: { VIRTUAL 16 TOTAL } { VIRTUAL 16 FREE }
                    continue; // Must have one node with attribute TOTAL and one with FREE

                long currentNumber;
                try
                { currentNumber = Convert.ToInt64(match.Groups[1].Value); }
                catch (Exception) { continue; }

                string typeName = match.Groups[2].Value;

                // If a type appears more than once, the last value wins.
                if (typeName.Equals("TOTAL"))
                    systemMemoryTotal = currentNumber;
                else if (typeName.Equals("FREE"))
                    systemMemoryFree = currentNumber;
            }

            // If either figure is missing, or free is greater than total, no usage can be derived.
            if (systemMemoryFree < 0 || systemMemoryTotal <= 0 || systemMemoryTotal < systemMemoryFree)
                return -1;

            // Example: TOTAL 16 and FREE 4 give used 12, and 100*12/16 = 75.
            return CalculateMemoryUsagePercent(systemMemoryTotal- systemMemoryFree, systemMemoryTotal);
        }

        /// <summary>
        /// Calculates TextureMemoryUsage as a percentage.
        /// 100 means that there is no memory at all available.
        /// 0 is the best possible value - it means that all memory is available.
        /// 
        /// answer from VizEngine:
        /// {MAIN*TEXTURE*MEMORY 0 TOTAL 52161024 PIXEL 13040256 ALLOCATED 0 SIZE 26080512} {MAIN*TEXTURE*MEMORY 0 OK}
        /// this gives me acutal memory
        /// Note Post (response) gives TEXTURE_MEMORY_USAGE in percent (0-100) 
        /// MAIN*TEXTURE*MEMORY 0 {VIZ_OP INFO_ADV {TEXTURE { TOTAL 1342012 PIXEL 677306 ALLOCATED 669146 SIZE 338653} { TOTAL 1342012 PIXEL 677306 ALLOCATED 669146 SIZE 338653}}}
        /// </summary>
        /// <param name="vizAnswer">The answer from the VizEngine for MEMORY_ADVANCED</param>
        /// <returns>Returns memory usage as a percentage.
        /// 100 means that there is no memory at all available.
        /// 0 is the best possible value - it means that all memory is available.
        /// The value -1 is returned if the answer does not match our regular expression or the math fails. This effectively "disables" this property.
        /// </returns>
        public static int CalculateTextureMemoryUsage(string vizAnswer)
        {
            Regex textureMatcher =
                new Regex(
                    @"\{\s*TOTAL\s+([0-9]+)\s+PIXEL\s+[0-9]+\s+ALLOCATED\s+[0-9]+\s+SIZE\s+([0-9]+)\s*\}");
            // Only the first TOTAL...SIZE block in the reply is read.
            Match match = textureMatcher.Match(vizAnswer);

            // Groups.Count is 3 even when nothing matched. A failed match then gives empty values,
            // Convert throws, and the catch returns -1.
            if (match.Groups.Count < 3)
                return -1;
            try
            {
                long total = Convert.ToInt64(match.Groups[1].Value);
                long free = Convert.ToInt64(match.Groups[2].Value);
                // SIZE is passed in as the "used" amount. Example: TOTAL 1342012 and SIZE 338653
                // give round(25.23) = 25.
                return CalculateMemoryUsagePercent(free, total);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Gives the string representation of this <see cref="VizHandlerModel"/>, including host and name at the time this method was called.
        /// </summary>
        /// <returns>The string in the format "(name) - (host)". E.g. "EC1Studio1 - Viz East 1"</returns>
        public override string ToString()
        {
            return Name + " - " + Host;
        }

        public override void RefreshStatus()
        {
            // The connection check is scheduled first, and then both memory requests are added on
            // top of it.
            base.RefreshStatus();
            RequestMemoryUsage();
        }

        protected override void OnCompletelyLoaded()
        {
            base.OnCompletelyLoaded();
            // The subscription is made only after loading, so renderers bound during the load do
            // not raise Host changes one by one.
            _renderers.CollectionChanged += OnCollectionChanged;
        }

        private static int CalculateMemoryUsagePercent(long used, long total)
        {
            // This also guards the cast: with used no greater than total, the result stays within
            // 0 to 100.
            if (used > total)
                return -1;
            if (total == 0)
                return -1;

            // Math.Round uses banker's rounding, so an exact half such as 12.5 becomes 12.
            return (int)Math.Round(100.0*used / total);
        }

        private void LoadLastElementDescription()
        {
            // Dispatcher and MseConnection are used without a null check here, unlike in
            // RequestMemoryUsage.
            Dispatcher.MseConnection.GetXml(_lastElement, OnGotElementXml, false, 0);
        }

        private void OnGotElementXml(string path, byte[] xml)
        {
            string desc = string.Empty;
            VdomParser parent = VdomParser.Create(xml);
            // The description comes from the first child node. When there is no child, it is set
            // to empty.
            if (parent.GetChild())
            {
                desc = parent.GetAttributeValue("description");
            }
            LastElementDescription = desc;
            // The property has a private auto-setter, so the change is raised explicitly.
            FirePropertyChanged(nameof(LastElementDescription));
        }

        /// <summary>
        /// Request memory usage on the viz engine.
        /// To get both System Memory Usage, and Texture Memory Usage, we schedule 2 commands.
        /// Each command adds an event handler. Once the answer is available, the event handler is called.
        /// </summary>
        private void RequestMemoryUsage()
        {
            // With no connection, the memory values stay as they are, -1 unless set before.
            if (Dispatcher == null || Dispatcher.MseConnection == null)
                return;

            var profileLogic = new ProfileMseLogic(new MseConnection(Dispatcher.MseConnection));
            // Each answer handler unsubscribes itself, so each scheduler reports to this model
            // only once.
            profileLogic.ScheduleVizCmdOnHandler(Name, "MAIN*SYSTEM*MEMORY_ADVANCED GET").AnswerAvailable += OnGotSystemMemoryUsage;
            profileLogic.ScheduleVizCmdOnHandler(Name, "MAIN*TEXTURE*MEMORY GET").AnswerAvailable += OnGotTextureMemoryUsage;
        }

        private void OnGotSystemMemoryUsage(VizCommandScheduler scheduler)
        {
            SystemMemoryUsage = CalculateSystemMemoryUsage(scheduler.Answer);
            scheduler.AnswerAvailable -= OnGotSystemMemoryUsage;
        }

        private void OnGotTextureMemoryUsage(VizCommandScheduler scheduler)
        {
            TextureMemoryUsage = CalculateTextureMemoryUsage(scheduler.Answer);
            scheduler.AnswerAvailable -= OnGotTextureMemoryUsage;
        }

        /// <summary>
        /// Returns the first renderer in the internal dictionary.
        /// It may return null if there are no renderers.
        /// </summary>
        private VizRenderer GetFirstRenderer()
        {
            // Dictionary order decides which renderer counts as first. Host uses the same order,
            // so the two stay consistent.
            if (_renderers.Values.Count == 0) return null;
            foreach (VizRenderer renderer in _renderers.Values)
            {
                return renderer;
            }
            return null;
        }

        /// <summary>
        /// When renderers are updated through the server, we need to dirty the Host child path property because it is now linked with renderers.
        /// </summary>
        private void OnCollectionChanged(object sender,NotifyCollectionChangedEventArgs e)
        {
            // Host is computed from the renderer keys, so any change to the renderers may change
            // it.
            FirePropertyChanged(nameof(Host));
        }
    }
}
