using System;
using System.ComponentModel;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Handler view model.
    /// </summary>
    public class HandlerViewModel: NotifyPropertyChangedBase, IHandler, IViewModel<VizAndVideoHandlerBase>, IDraggableObject
    {
        public HandlerViewModel(VizAndVideoHandlerBase model) {
            Model = model;
            Model.PropertyChanged += ModelPropertyChanged;
        }

        #region Properties
        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName {
            get {
                // Only VizVideoHandler has its own display name; every other handler shows its
                // host.
                return Model is VizVideoHandler ? ((VizVideoHandler) (Model)).DisplayName : Model.Host;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="HandlerViewModel"/> is connected.
        /// </summary>
        /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
        public bool Connected {
            get { return Model.Connected; }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public HandlerStatus Status {
            get { return Model.Status; }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type {
            get { return Model.Type; }
        }

        /// <summary>
        /// Gets the warning text.
        /// </summary>
        /// <value>The warning text.</value>
        public string WarningText {
            get {
                var model = Model.HandlerModel as VizHandlerModel;
                const string info = "\nEach Viz engine should be added independently and added to the channel one by one";
                // Warns only when one Viz handler carries two or more renderers, listing their
                // names comma-separated.
                if (model != null && model.Renderers.Count > 1) {
                    return "This Viz handler has been configured with more than one renderer (" + model.Renderers.Values.Select(renderer => renderer.Name).ToList().CommaText() + ")."
                           + info;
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
                // With status Ok and no warning, this leaves only a newline, which Trim removes,
                // so the tooltip becomes null and none is shown.
                string sText = string.Format("{0}{1}{2}", (Status != HandlerStatus.Good ? StatusString : null), Environment.NewLine, WarningText).Trim();
                return string.IsNullOrEmpty(sText) ? null : sText;
            }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public VizAndVideoHandlerBase Model { get; private set; }

        /// <summary>
        /// Gets the status string.
        /// </summary>
        /// <value>The status string.</value>
        public string StatusString {
            get {
                // Drops a leading "error:" prefix in any case, e.g. "Error: timeout" shows as
                // "timeout".
                var statusString = Model.StatusString.Trim();
                const string errorString = "error:";
                if (statusString.StartsWith(errorString, StringComparison.InvariantCultureIgnoreCase)) {
                    statusString = statusString.Substring(errorString.Length).Trim();
                }
                return statusString;
            }
        }

        /// <summary>
        /// Gets the draggable type.
        /// </summary>
        /// <value>The type of the draggable.</value>
        public string DraggableType {
            get {
                return Type;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the publishing point URI.
        /// </summary>
        /// <value>The publishing point URI.</value>
        public string PublishingPointUri {
            get {
                return Model.PublishingPointUri;
            }
            set {
                Model.PublishingPointUri = value;
                FirePropertyChanged("PublisihingPointUri");
            }
        }

        /// <summary>
        /// Gets or sets the publishing point id.
        /// </summary>
        /// <value>The publishing point URI.</value>
        public string PublishingPointId {
            get {
                return Model.PublishingPointId;
            }
            set {
                Model.PublishingPointId = value;
                FirePropertyChanged("PublisihingPointId");
            }
        }

        #region IDraggableObject members

        /// <summary>
        /// Gets a value indicating whether this instance is ancestor of the specified obj.
        /// </summary>
        /// <returns><c>true</c> if this instance is ancestor of the specified obj; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        public bool IsAncestorOf(object obj) {
            return false;
        }

        /// <summary>
        /// Determines whether [is sibling of] the specified obj.
        /// </summary>
        /// <returns><c>true</c> if [is sibling of] the specified obj; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        public bool IsSiblingOf(object obj) {
            return false;
        }

        #endregion

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Model changes are mapped onto the view-model properties derived from them, so
            // bindings to computed text refresh too.
            switch (e.PropertyName) {
                case "Host":
                case "Port":
                case "Fullscreen":
                case "ClipChannel":
                    FirePropertyChanged("DisplayName");
                    break;
                case "StatusString":
                    FirePropertyChanged("StatusString");
                    FirePropertyChanged("WarningText");
                    FirePropertyChanged("ToolTipText");
                    break;
                case "PublishingPointUri":
                    FirePropertyChanged("PublishingPointUri");
                    FirePropertyChanged("StatusString");
                    FirePropertyChanged("Status");
                    FirePropertyChanged("ToolTipText");
                    break;
                default:
                    FirePropertyChanged(e.PropertyName);
                    break;
            }
        }

    }
}
