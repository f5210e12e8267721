using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Selroto.Collections;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Channel view model.
    /// </summary>
    public class ChannelViewModel: ViewModelBase<Channel>
    {
        #region Fields 

        /// <summary>
        /// Model property names that change what the channel looks like and raise
        /// VisiblePropertyChanged; names must match the model exactly.
        /// </summary>
        private readonly List<string> interestingProperties = new List<string> { "IsVideoChannel", "IsVizChannel", "IsVideoProgram", "IsVideoPreview", "IsVizPreview", "IsVizProgram", "Name" };

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelViewModel"/> class.
        /// </summary>
        /// <param name="model">The model. (Channel).</param>
        public ChannelViewModel(Channel model) {
            Model = model;
            model.PropertyChanged += ModelPropertyChanged;
            Outputs = new ObservableCollection<OutputViewModel>();
            CollectionWrapper<OutputViewModel, Output>.WrapCollection(model.Outputs, Outputs);
        }

        #region Events

        /// <summary>
        /// Occurs when [visible property changed].
        /// </summary>
        public event EventHandler VisiblePropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the outputs.
        /// </summary>
        /// <value>
        /// The outputs.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Warning disabled.")]
        public ObservableCollection<OutputViewModel> Outputs { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get {
                return Model.Name;
            }
            set {
                Model.Name = value;
            }
        }

        /// <summary>
        /// Gets the tool tip text.
        /// </summary>
        /// <value>The tool tip text.</value>
        public string ToolTipText {
            get {
                var toolTipText = Name + " (Click to reconnect)";
                if (IsArmed) {
                    // Available and Loaded are fractions scaled to whole percent and truncated,
                    // e.g. 0.756 becomes "75%".
                    string available = ((int) (Model.PlayoutSlot.Available*100)) + "%";
                    string loaded = ((int) (Model.PlayoutSlot.Loaded*100)) + "%";
                    toolTipText += Environment.NewLine + "Armed: " + Model.PlayoutSlot.Description;
                    if (!String.IsNullOrEmpty(Model.PlayoutSlot.Duration)) {
                        toolTipText += " (" + Model.PlayoutSlot.Duration + ")";
                    }
                    toolTipText += " Available: " + available;
                    toolTipText += " Loaded: " + loaded;
                }
                return toolTipText;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [viz connected].
        /// </summary>
        /// <value><c>true</c> if [viz connected]; otherwise, <c>false</c>.</value>
        public bool VizConnected {
            get {
                return Model.VizConnected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [video connected].
        /// </summary>
        /// <value><c>true</c> if [video connected]; otherwise, <c>false</c>.</value>
        public bool VideoConnected {
            get {
                return Model.VideoConnected;
            }
        }

        /// <summary>
        /// Gets the viz status.
        /// </summary>
        /// <value>The viz status.</value>
        public HandlerStatus VizStatus {
            get {
                return Model.VizStatus;
            }
        }

        /// <summary>
        /// Gets the video status.
        /// </summary>
        /// <value>The video status.</value>
        public HandlerStatus VideoStatus {
            get {
                return Model.VideoStatus;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is viz channel.
        /// </summary>
        /// <value><c>true</c> if this instance is viz channel; otherwise, <c>false</c>.</value>
        public bool IsVizChannel {
            get {
                return Model.IsVizChannel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is video channel.
        /// </summary>
        /// <value><c>true</c> if this instance is video channel; otherwise, <c>false</c>.</value>
        public bool IsVideoChannel {
            get {
                return Model.IsVideoChannel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is video program.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video program; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoProgram {
            get {
                return Model.IsVideoProgram;
            }
            set {
                Model.IsVideoProgram = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can show video preview.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can show video preview; otherwise, <c>false</c>.
        /// </value>
        public bool IsVideoPreview {
            get {
                return Model.IsVideoPreview;
            }
            set {
                Model.IsVideoPreview = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is viz program.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is viz program; otherwise, <c>false</c>.
        /// </value>
        public bool IsVizProgram {
            get {
                return Model.IsVizProgram;
            }
            set {
                Model.IsVizProgram = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is viz preview.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is viz preview; otherwise, <c>false</c>.
        /// </value>
        public bool IsVizPreview {
            get {
                return Model.IsVizPreview;
            }
            set {
                Model.IsVizPreview = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is armed.
        /// </summary>
        /// <value><c>true</c> if this instance is armed; otherwise, <c>false</c>.</value>
        public bool IsArmed {
            get {
                return Model.IsArmed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [should allocate].
        /// </summary>
        /// <value><c>true</c> if [should allocate]; otherwise, <c>false</c>.</value>
        public bool ShouldAllocate {
            get {
                return Model.ShouldAllocate;
            }
            set {
                Model.ShouldAllocate = value;
            }
        }
        #endregion

        internal void Delete() {
            // Removes this channel from its parent profile; this view model is expected to drop
            // out through the wrapped collection.
            Model.Parent.RemoveChannel(Model);
        }

        internal void AddOutput(HandlerViewModel handler) {
            // A null handler is ignored rather than added.
            if (handler != null) {
                Model.AddOutput(handler.Model);
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsArmed") {
                // The tooltip's armed section depends on IsArmed, so its text must be refreshed
                // when that changes.
                FirePropertyChanged("ToolTipText");
            }
            // Check if we should manually fire the VisibilityPropertyChanged event (Not using automatic event & databinding propagation)
            if (interestingProperties.Contains(e.PropertyName)) {
                InvokeVisiblePropertyChanged(System.EventArgs.Empty);
            }
        }

        private void InvokeVisiblePropertyChanged(System.EventArgs e) {
            var handler = VisiblePropertyChanged;
            if (handler != null) {
                handler(this, e);
            }
        }
    }
}
