using System.Windows.Input;
using Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser
{
    /// <summary>
    /// Bindable holder for the payload detail view. It groups the payload editor, the save and
    /// refresh commands and the entry-add view model. All of these are assigned from outside, and
    /// each setter goes through Set so bound views are notified.
    /// </summary>
    internal class PayloadDetailViewModel : Selroto.Collections.NotifyPropertyChangedBase
    {
        #region Private fields

        private PayloadEditorViewModel payloadEditorVm;
        private ICommand savePayloadCommand;
        private ICommand refreshPayloadCommand;
        private EntryEdit.EntryEditViewModel entryEditVm;

        #endregion Private fields

        /// <summary>
        /// Gets or sets the PayloadEditorVm.
        /// </summary>
        public PayloadEditorViewModel PayloadEditorVm
        {
            get { return payloadEditorVm; }
            set { Set(ref payloadEditorVm, value); }
        }

        /// <summary>
        /// Gets or sets the SavePayloadCommand.
        /// </summary>
        public ICommand SavePayloadCommand
        {
            get { return savePayloadCommand; }
            set { Set(ref savePayloadCommand, value); }
        }

        /// <summary>
        /// Gets or sets the RefreshPayloadCommand.
        /// </summary>
        public ICommand RefreshPayloadCommand
        {
            get { return refreshPayloadCommand; }
            set { Set(ref refreshPayloadCommand, value); }
        }

        /// <summary>
        /// Gets or sets the EntryEditVm.
        /// </summary>
        public EntryEditViewModel EntryEditVm
        {
            get { return entryEditVm; }
            set { Set(ref entryEditVm, value); }
        }
    }
}
