using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile;
using Selroto.Utilities.General;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Output view model.
    /// </summary>
    public class OutputViewModel : ViewModelBase<Output>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputViewModel"/> class.
        /// </summary>
        /// <param name="output">Output.</param>
        public OutputViewModel(Output output) {
            Model = output;
            Model.PropertyChanged += OutputModelPropertyChanged;
        }

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this instance has concept context override.
        /// </summary>
        /// <value><c>true</c> if this instance has concept context override; otherwise, <c>false</c>.</value>
        public bool HasConceptContextOverride {
            get {
                // Any non-empty concept context counts as an override.
                return !string.IsNullOrEmpty(Model.ConceptContext);
            }
        }

        /// <summary>
        /// Gets or sets the context of the concept.
        /// </summary>
        /// <value>The context of the concept.</value>
        public string ConceptContext {
            get {
                return Model.ConceptContext;
            }
            set {
                Model.ConceptContext = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="OutputViewModel"/> is connected.
        /// </summary>
        /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
        public bool Connected {
            get {
                return Model.Connected;
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public HandlerStatus Status {
            get {
                return Model.Status;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type {
            get {
                return Model.HandlerType;
            }
        }

        /// <summary>
        /// Gets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        public string HostName {
            get {
                return Model.HostName;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName {
            get {
                return Model.DisplayName;
            }
        }
 
        /// <summary>
        /// Gets the warning text.
        /// </summary>
        /// <value>The warning text.</value>
        public string WarningText {
            get {
                // Outputs without a handler never show a warning.
                if (Model.Handler == null) {
                    return null;
                }
                var model = Model.Handler.HandlerModel as VizHandlerModel;
                if (model != null && model.Renderers.Count > 1) {
                    return "This Viz handler has been configured with more than one renderer (" + model.Renderers.Values.Select(renderer => renderer.Name).ToList().CommaText() + ")."
                           + "\nEach Viz engine should be added independently and added to the channel one by one";
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the tool tip text.
        /// </summary>
        /// <value>The tool tip text.</value>
        public string ToolTipText {
            get {
                // Combines status text only when status is not Ok, plus any warning; if both are
                // absent, the result is null.
                string sText = string.Format("{0}{1}{2}", (Status != HandlerStatus.Good ? StatusString : null), Environment.NewLine, WarningText).Trim();
                return string.IsNullOrEmpty(sText) ? null : sText;
            }
        }

        /// <summary>
        /// Gets the status string.
        /// </summary>
        /// <value>The status string.</value>
        public string StatusString {
            get {
                var statusString = Model.StatusString.Trim();
                const string errorString = "error:";
                if (statusString.StartsWith(errorString, StringComparison.InvariantCultureIgnoreCase)) {
                    statusString = statusString.Substring(errorString.Length).Trim();
                }
                return statusString;
            }
        }

        /// <summary>
        /// Gets the system memory usage.
        /// </summary>
        /// <value>The system memory usage.</value>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public int SystemMemoryUsage {
            get { return Model.SystemMemoryUsage; }
        }

        /// <summary>
        /// Gets the texture memory usage.
        /// </summary>
        /// <value>The texture memory usage.</value>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public int TextureMemoryUsage {
            get { return Model.TextureMemoryUsage; }
        }

        /// <summary>
        /// Gets the hint text.
        /// </summary>
        /// <value>The hint text.</value>
        public string HintText {
            get {
                var hintText = new StringBuilder("Click to refresh status and current memory usage");
                // Negative memory values mean no reading, so that line is left out of the hint.
                if (SystemMemoryUsage >= 0) {
                    hintText.Append("\nSystem Memory Usage: " + SystemMemoryUsage + "%");
                }
                if (TextureMemoryUsage >= 0) {
                    hintText.Append("\nTexture Memory Usage: " + TextureMemoryUsage + "%");
                }
                // The status line shows the raw status trimmed, without stripping an "error:"
                // prefix as StatusString does.
                if (!String.IsNullOrEmpty(Model.StatusString)) {
                    hintText.Append("\nStatus: " + Model.StatusString.Trim());
                }
                return hintText.ToString();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OutputViewModel"/> is initializing.
        /// </summary>
        /// <value><c>true</c> if is initializing; otherwise, <c>false</c>.</value>
        public bool IsReInitializing {
            [DebuggerStepThrough]
            get { return Model.IsReInitializing; }
            [DebuggerStepThrough]
            set { Model.IsReInitializing = value; }
        }
        #endregion

        /// <summary>
        /// Delete this instance.
        /// </summary>
        public void Delete() {
            // Removes this output from its parent channel through the model.
            Model.Parent.RemoveOutput(Model);
        }

        /// <summary>
        /// Clears the memory usage.
        /// </summary>
        public void ClearMemoryUsage() {
            Model.ClearMemoryUsage();
        }

        private void OutputModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                // The hint text lists memory usage, so it must refresh whenever either figure
                // changes.
                case "SystemMemoryUsage":
                case "TextureMemoryUsage":
                    FirePropertyChanged(e.PropertyName);
                    FirePropertyChanged("HintText");
                    break;
                case "StatusString":
                    FirePropertyChanged("StatusString");
                    FirePropertyChanged("WarningText");
                    FirePropertyChanged("HintText");
                    FirePropertyChanged("ToolTipText");
                    break;
                // A publishing point change can alter status and its texts, so all dependent
                // properties are raised.
                case "PublishingPointUri":
                    FirePropertyChanged("PublishingPointUri");
                    FirePropertyChanged("StatusString");
                    FirePropertyChanged("Status");
                    FirePropertyChanged("ToolTipText");
                    FirePropertyChanged("HintText");
                    break;
                case "ConceptContext":
                    FirePropertyChanged("ConceptContext");
                    FirePropertyChanged("HasConceptContextOverride");
                    break;
                default:
                    FirePropertyChanged(e.PropertyName);
                    break;
            }
        }
    }
}
