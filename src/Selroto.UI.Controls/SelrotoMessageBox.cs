/*
 * Shows message boxes as in-window modal windows built from a view model and the data template
 * stored under ModalWindowDataTemplateKey. The MessageBoxButton overloads turn the standard button
 * sets into a result list with a default index and a cancel index, then funnel into the general
 * overload, which takes parallel label and value arrays. That overload builds a
 * MessageBoxViewModel, asks WindowManager for a modal window, plays the sound for the icon and
 * shows the window as a dialog. The result is the value of the pressed button, or the cancel
 * button's value when the window closes without a button press. All buttons share one command that
 * records the pressed button's value and closes the attached window.
 */
using System.Windows;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows.Input;

namespace Selroto.UI.Controls {
    public static class SelrotoMessageBox {
        /// <summary>
        /// Resource key for the data template that renders MessageBoxViewModel.
        /// </summary>
        public static readonly ComponentResourceKey ModalWindowDataTemplateKey = new ComponentResourceKey(typeof(SelrotoMessageBox), "ModalWindowDataTemplate");

        public static MessageBoxResult Show(string messageBoxText) {
            return Show(messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption) {
            return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) {
            return Show(messageBoxText, caption, button, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) {
            return Show(messageBoxText, caption, button, icon, null);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult? defaultResult) {
            var resultList = new List<MessageBoxResult>();
            MessageBoxResult? defaultOkResult = null;
            MessageBoxResult? defaultCancelResult = null;

            // defaultOkResult is the fallback default button and defaultCancelResult the value
            // returned when the box closes without a button press; OK uses OK for both, while
            // YesNo has no cancel value, so its box has no close button and yields None if closed
            // unanswered.
            switch (button) {
                case MessageBoxButton.OK:
                    resultList.Add(MessageBoxResult.OK);
                    defaultOkResult = MessageBoxResult.OK;
                    defaultCancelResult = MessageBoxResult.OK;
                    break;

                case MessageBoxButton.OKCancel:
                    resultList.Add(MessageBoxResult.OK);
                    resultList.Add(MessageBoxResult.Cancel);
                    defaultOkResult = MessageBoxResult.OK;
                    defaultCancelResult = MessageBoxResult.Cancel;
                    break;

                case MessageBoxButton.YesNo:
                    resultList.Add(MessageBoxResult.Yes);
                    resultList.Add(MessageBoxResult.No);
                    defaultOkResult = MessageBoxResult.No;
                    break;

                case MessageBoxButton.YesNoCancel:
                    resultList.Add(MessageBoxResult.Yes);
                    resultList.Add(MessageBoxResult.No);
                    resultList.Add(MessageBoxResult.Cancel);
                    defaultOkResult = MessageBoxResult.No;
                    defaultCancelResult = MessageBoxResult.Cancel;
                    break;
            }

            // A requested default that is not among the buttons is discarded; for example
            // YesNoCancel with defaultResult OK falls back to No, giving defaultIndex 1 and
            // cancelIndex 2.
            if (defaultResult != null) {
                if (!resultList.Contains(defaultResult.Value)) {
                    defaultResult = null;
                }
            }

            if (defaultResult == null) {
                defaultResult = defaultOkResult;
            }

            var defaultIndex = resultList.IndexOf(defaultResult.Value);
            var cancelIndex = defaultCancelResult.HasValue ? resultList.IndexOf(defaultCancelResult.Value) : -1;

            // The enum values serve as both the button content and the returned values.
            var buttonValues = resultList.Cast<Object>().ToArray();

            object result = Show(messageBoxText, caption, icon, buttonValues, buttonValues, defaultIndex, cancelIndex);
            // Null means no cancel value was preset and no button was pressed; it is mapped to
            // None.
            if (result == null) {
                return MessageBoxResult.None;
            }

            return (MessageBoxResult)result;
        }

        /// <summary>
        /// Each button is its own value, the first is the default and there is no cancel index, so
        /// the box has no close button.
        /// </summary>
        public static object Show(string messageBoxText, string caption, params object[] buttons) {
            return Show(messageBoxText, caption, MessageBoxImage.None, buttons, buttons);
        }

        public static object Show(string messageBoxText, string caption, MessageBoxImage icon, params object[] buttons) {
            return Show(messageBoxText, caption, icon, buttons, buttons);
        }

        public static object Show(string messageBoxText, string caption, MessageBoxImage icon, object[] buttons, int defaultButton = 0, int defaultCancelButton = -1) {
            return Show(messageBoxText, caption, icon, buttons, buttons, defaultButton, defaultCancelButton);
        }

        public static object Show(string messageBoxText, string caption, MessageBoxImage icon, object[] buttonLabels, object[] buttonValues, int defaultButton = 0, int defaultCancelButton = -1) {
            if (buttonLabels == null) {
                throw new ArgumentNullException("buttonLabels");
            }

            if (buttonValues == null) {
                throw new ArgumentNullException("buttonValues");
            }

            var viewModel = new MessageBoxViewModel();
            viewModel.Text = messageBoxText;
            viewModel.Icon = icon;

            // Entries beyond the shorter array are dropped: 3 labels with 2 values give 2 buttons.
            var minLength = Math.Min(buttonLabels.Length, buttonValues.Length);
            for (int i = 0; i < minLength; i++) {
                // An index outside the range marks no button, so the default of -1 for
                // defaultCancelButton means there is no cancel button.
                viewModel.AddButton(buttonLabels[i], buttonValues[i], i == defaultButton, i == defaultCancelButton);
            }

            // If no modal window comes back, nothing is shown and the preset cancel value, or
            // null, is returned at once.
            var modal = WindowManager.CreateModalWindow(ModalWindowDataTemplateKey, viewModel);
            if (modal == null) {
                return viewModel.Result;
            }

            modal.Title = (caption ?? String.Empty);
            // The close button appears only when there is a cancel index; closing through it
            // leaves Result at the preset cancel value.
            modal.HasClose = defaultCancelButton != -1;

            PlaySound(icon);

            modal.ShowDialog();

            // Read after ShowDialog returns; holds the pressed button's value or the preset cancel
            // value.
            return viewModel.Result;
        }

        /// <summary>
        /// Error, Stop, Warning and Information share values with Hand, Exclamation and Asterisk,
        /// so they play the same sounds; None plays nothing.
        /// </summary>
        private static void PlaySound(MessageBoxImage icon) {
            switch (icon) {
                case MessageBoxImage.Hand:
                    SystemSounds.Hand.Play();
                    break;

                case MessageBoxImage.Question:
                    SystemSounds.Question.Play();
                    break;

                case MessageBoxImage.Exclamation:
                    SystemSounds.Exclamation.Play();
                    break;

                case MessageBoxImage.Asterisk:
                    SystemSounds.Asterisk.Play();
                    break;
            }
        }

        /// <summary>
        /// View model the template binds to: text, icon, the button list and the result, plus the
        /// attached modal window so that a button press can close it.
        /// </summary>
        private class MessageBoxViewModel : NotifyBase, IModalWindowContent {
            private readonly ICommand command;
            private readonly IList<MessageBoxButtonViewModel> buttons;
            private string text;
            private MessageBoxImage icon;
            private IModalWindow window;

            public MessageBoxViewModel() {
                // One command serves every button; its parameter is the pressed button's view
                // model, which ButtonSelected receives.
                command = ActionCommand<MessageBoxButtonViewModel>.Do(ButtonSelected);
                buttons = new ObservableCollection<MessageBoxButtonViewModel>();
            }

            public string Text {
                get { return text; }
                set { SetProperty(ref text, value, "Text"); }
            }

            public MessageBoxImage Icon {
                get { return icon; }
                set { SetProperty(ref icon, value, "Icon"); }
            }

            public IList<MessageBoxButtonViewModel> Buttons {
                get { return buttons; }
            }

            /// <summary>
            /// Preset by AddButton to the cancel button's value, then overwritten by
            /// ButtonSelected; stays null when neither happens.
            /// </summary>
            public object Result { get; set; }

            /// <summary>
            /// Keeps the window from the attach notice, such as the one
            /// ModalWindowHelper.RegisterModalWindow sends; ButtonSelected closes this window.
            /// </summary>
            public void ModalWindowAttached(IModalWindow window) {
                this.window = window;
            }

            public void ModalWindowDeattached(IModalWindow window) {
                this.window = null;
            }

            public void AddButton(object content, object value, bool isDefaultOK, bool isDefaultCancel) {
                buttons.Add(new MessageBoxButtonViewModel(content, value, isDefaultOK, command));

                // Presetting Result makes a close without a button press yield the cancel value,
                // e.g. Cancel for OKCancel or OK for OK.
                if (isDefaultCancel) {
                    Result = value;
                }
            }

            /// <summary>
            /// The value is stored before the window closes, so Show reads it once ShowDialog
            /// returns.
            /// </summary>
            private void ButtonSelected(MessageBoxButtonViewModel button) {
                Result = button.Value;
                window.Close();
            }

            /// <summary>
            /// One button as the template binds it: content, returned value, default flag and the
            /// command shared by all buttons.
            /// </summary>
            internal class MessageBoxButtonViewModel : NotifyBase {
                private object content;
                private object value;
                private bool isDefault;
                private readonly ICommand command;

                public MessageBoxButtonViewModel(object content, object value, bool isDefault, ICommand command) {
                    this.content = content;
                    this.value = value;
                    this.isDefault = isDefault;
                    this.command = command;
                }

                public object Content {
                    get { return content; }
                    set { SetProperty(ref content, value, "Content"); }
                }

                public object Value {
                    get { return value; }
                    set { SetProperty(ref this.value, value, "Value"); }
                }

                public bool IsDefault {
                    get { return isDefault; }
                    set { SetProperty(ref isDefault, value, "IsDefault"); }
                }

                public ICommand Command {
                    get { return command; }
                }
            }
        }
    }
}
