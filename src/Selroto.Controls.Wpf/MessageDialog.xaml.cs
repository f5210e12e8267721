using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Selroto.Utilities;

namespace Selroto.Controls.Wpf
{
    /// <summary>
    /// Code-behind class for the MessageDialog window.
    /// </summary>
    public partial class MessageDialog : Window
    {
        private MessageBoxResult messageDialogResult;
        private bool canCloseUsingRedX;
        private MessageBoxResult resultWhenClosedWithRedX;
       
        /// <summary>
        /// Create a MessageDialog with the specified text.
        /// </summary>
        /// <param name="messageDialogText">Text to show in the MessageDialog box.</param>
        public MessageDialog(string messageDialogText)
            : this(messageDialogText, string.Empty)
        {
        }

        /// <summary>
        /// Create a MessageDialog with the specified caption and message.
        /// </summary>
        /// <param name="messageDialogText">Text to show in the MessageDialog box.</param>
        /// <param name="caption">Caption to display in the title bar.</param>
        public MessageDialog(string messageDialogText, string caption)
            : this(messageDialogText, caption, MessageDialogButton.OK)
        {
        }

        /// <summary>
        /// Create a MessageDialog with the specified caption, message, and buttons.
        /// </summary>
        /// <param name="messageDialogText">Text to show in the MessageDialog box.</param>
        /// <param name="caption">Caption to display in the title bar.</param>
        /// <param name="button">Specifies which button or buttons to display on the MessageDialog.</param>
        public MessageDialog(string messageDialogText, string caption, MessageDialogButton button)
            : this(messageDialogText, caption, button, MessageBoxImage.None)
        {
        }

        /// <summary>
        /// Create a MessageDialog with the specified caption, message, buttons and icon.
        /// </summary>
        /// <param name="messageDialogText">Text to show in the MessageDialog box.</param>
        /// <param name="caption">Caption to display in the title bar.</param>
        /// <param name="button">Specifies which button or buttons to display on the MessageDialog.</param>
        /// <param name="icon">Specifies the icon to show on the MessageDialog box.</param>
        public MessageDialog(string messageDialogText, string caption, MessageDialogButton button, MessageBoxImage icon)
            : this(messageDialogText, caption, button, icon, MessageBoxButtonToDefaultMessageBoxResult(button))
        {
        }

        /// <summary>
        /// Create a MessageDialog with the specified caption, message, buttons and icon.
        /// </summary>
        /// <param name="messageDialogText">Text to show in the MessageDialog box.</param>
        /// <param name="caption">Caption to display in the title bar.</param>
        /// <param name="button">Specifies which button or buttons to display on the MessageDialog.</param>
        /// <param name="icon">Specifies the icon to show on the MessageDialog box.</param>
        /// <param name="defaultResult">Specifies which MessageDialogResult is returned if the user presses enter.</param>
        public MessageDialog(string messageDialogText, string caption, MessageDialogButton button,
                             MessageBoxImage icon, MessageBoxResult defaultResult)
            : this()
        {
            // Null text or caption is rejected, while empty strings are accepted as they are.
            if (messageDialogText == null)
            {
                throw new ArgumentNullException("messageDialogText");
            }
            if (caption == null)
            {
                throw new ArgumentNullException("caption");
            }
            TextMessageBox.Text = messageDialogText;
            Title = caption;
            // AddButtons sets the red-X rules that OnClosing reads, so it has to run before the
            // dialog is shown.
            AddButtons(button, defaultResult);
            AddIcon(icon);
            // The result stays None until a button click or a permitted red-X close sets it.
            messageDialogResult = MessageBoxResult.None;
        }

        private MessageDialog()
        {
            // InitializeComponent creates the named elements, so every public constructor chains
            // here before it touches TextMessageBox, IconBox or ButtonsBox.
            InitializeComponent();
        }

        /// <summary>
        /// Which button was pressed by the user to close the MessageDialog, by default MessageDialogResult.None.
        /// </summary>
        public MessageBoxResult MessageDialogResult
        {
            get { return messageDialogResult; }
        }

        /// <summary>
        /// Runs for every close, including the one caused by a button setting DialogResult. The
        /// button handler sets messageDialogResult first, so a button close skips this block and
        /// goes through unchanged.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // MessageDialogResult is MessageDialogResult.None if the process
            // that caused this OnClosing event to be invoked wasn't triggered
            // by one of the dialog's buttons.
            if (MessageDialogResult == MessageBoxResult.None) {
                // Closes that no button caused are refused when the red X is not allowed. With
                // YesNo this is always the case, so only Yes or No can close the dialog.
                if (!canCloseUsingRedX) {
                    e.Cancel = true;
                    return;
                }
                else {
                    // A permitted red-X close reports the fallback chosen in AddButtons. For
                    // OKCancel and YesNoCancel that is Cancel, which gives ShowDialog a null
                    // result.
                    messageDialogResult = resultWhenClosedWithRedX;
                    DialogResult = MessageBoxResultToDialogResult(resultWhenClosedWithRedX);
                }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Picks the leftmost button as the default, for example Yes for YesNoCancel. An undefined
        /// value gives None, and AddButtons then throws for it.
        /// </summary>
        private static MessageBoxResult MessageBoxButtonToDefaultMessageBoxResult(MessageDialogButton button)
        {
            switch (button)
            {
                case MessageDialogButton.OK:
                case MessageDialogButton.OKCancel:
                    return MessageBoxResult.OK;
                case MessageDialogButton.Cancel:
                    return MessageBoxResult.Cancel;
                case MessageDialogButton.YesNo:
                case MessageDialogButton.YesNoCancel:
                    return MessageBoxResult.Yes;
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// None, Cancel and undefined values all map to null, so a null DialogResult does not tell
        /// Cancel apart from a close that no button caused.
        /// </summary>
        private static bool? MessageBoxResultToDialogResult(MessageBoxResult messageDialogResult)
        {
            switch (messageDialogResult)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                case MessageBoxResult.Cancel:
                    return null;
            }
            return null;
        }

        private void AddIcon(MessageBoxImage iconSpecification)
        {
            if (iconSpecification == MessageBoxImage.None)
            {
                IconBox.Visibility = Visibility.Collapsed;
                return;
            }

            System.Drawing.Icon icon = null;
            // MessageBoxImage aliases share values: Information equals Asterisk, Hand and Stop
            // equal Error, and Exclamation equals Warning. So every named value except None
            // reaches a branch below.
            if (iconSpecification == MessageBoxImage.Asterisk)
            {
                icon = System.Drawing.SystemIcons.Asterisk;
            }
            else if (iconSpecification == MessageBoxImage.Error)
            {
                icon = System.Drawing.SystemIcons.Error;
            }
           else if (iconSpecification == MessageBoxImage.Warning)
            {
                icon = System.Drawing.SystemIcons.Exclamation;
            }
            else if (iconSpecification == MessageBoxImage.Question)
            {
                icon = System.Drawing.SystemIcons.Question;
            }
            else
            {
                throw new ArgumentException("iconSpecification");
            }
            // An empty Int32Rect converts the whole icon.
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                new Int32Rect(),
                BitmapSizeOptions.FromEmptyOptions());
            IconBox.Source = bitmapSource;
        }

        private void AddButtons(MessageDialogButton buttonSpecfication, MessageBoxResult defaultResult)
        {
            List<System.Windows.Controls.Button> buttons = new List<System.Windows.Controls.Button>();

            switch (buttonSpecfication)
            {
                case MessageDialogButton.OK:
                    canCloseUsingRedX = true;
                    resultWhenClosedWithRedX = MessageBoxResult.OK;

                    buttons.Add(CreateButton("OK", MessageBoxResult.OK, defaultResult == MessageBoxResult.OK, true));
                    break;
                case MessageDialogButton.Cancel:
                    canCloseUsingRedX = true;
                    resultWhenClosedWithRedX = MessageBoxResult.Cancel;

                    buttons.Add(CreateButton("Cancel", MessageBoxResult.Cancel, defaultResult == MessageBoxResult.Cancel, true));
                    break;
                case MessageDialogButton.OKCancel:
                    canCloseUsingRedX = true;
                    resultWhenClosedWithRedX = MessageBoxResult.Cancel;

                    buttons.Add(CreateButton("OK", MessageBoxResult.OK, defaultResult == MessageBoxResult.OK, false));
                    // Cancel becomes the default for any defaultResult other than OK or None. Yes,
                    // No and Cancel all make it the default, so exactly one button is default
                    // unless None is passed.
                    buttons.Add(CreateButton("Cancel", MessageBoxResult.Cancel,
                                             defaultResult != MessageBoxResult.OK && defaultResult != MessageBoxResult.None,
                                             true));
                    break;
                case MessageDialogButton.YesNo:
                    canCloseUsingRedX = false;

                    buttons.Add(CreateButton("Yes", MessageBoxResult.Yes, defaultResult == MessageBoxResult.Yes, false));
                    // No becomes the default for any value except Yes or None. No button here is
                    // IsCancel, so Escape does not close a YesNo dialog.
                    buttons.Add(CreateButton("No", MessageBoxResult.No,
                                             defaultResult != MessageBoxResult.Yes && defaultResult != MessageBoxResult.None,
                                             false));
                    break;
                case MessageDialogButton.YesNoCancel:
                    canCloseUsingRedX = true;
                    resultWhenClosedWithRedX = MessageBoxResult.Cancel;

                    buttons.Add(CreateButton("Yes", MessageBoxResult.Yes, defaultResult == MessageBoxResult.Yes, false));
                    buttons.Add(CreateButton("No", MessageBoxResult.No, defaultResult == MessageBoxResult.No, false));
                    // Cancel becomes the default unless Yes, No or None was asked for. It is also
                    // the only IsCancel button.
                    buttons.Add(CreateButton("Cancel", MessageBoxResult.Cancel,
                                             defaultResult != MessageBoxResult.Yes && defaultResult != MessageBoxResult.No && defaultResult != MessageBoxResult.None,
                                             true));
                    break;
                case MessageDialogButton.None:
                    // Without buttons the dialog must still close when code (or the red X) closes it.
                    canCloseUsingRedX = true;
                    resultWhenClosedWithRedX = MessageBoxResult.None;
                    break;
                default:
                    throw new ArgumentException("buttonSpecfication");
            }

            // ButtonsBox flows right to left, so its first child sits at the far right. Adding the
            // list reversed puts the buttons back in listed order from left to right. For example,
            // OK and Cancel show as "OK  Cancel", with Cancel rightmost.
            foreach (System.Windows.Controls.Button button in buttons.Reverse<System.Windows.Controls.Button>())
            {
                ButtonsBox.Children.Add(button);
            }
        }

        private System.Windows.Controls.Button CreateButton(string label, MessageBoxResult messageDialogResult)
        {
            return CreateButton(label, messageDialogResult, false, false);
        }

        private System.Windows.Controls.Button CreateButton(string label, MessageBoxResult messageDialogResult, bool isDefault, bool isCancel)
        {
            // This is mapped once per button and captured by the click handler. OK and Yes give
            // true, No gives false, and Cancel gives null.
            var dialogResult = MessageBoxResultToDialogResult(messageDialogResult);
            System.Windows.Controls.Button button = new System.Windows.Controls.Button {
                Content = label,
                IsDefault = isDefault,
                IsCancel = isCancel,
            };
            button.Click += delegate {
                // This must be assigned before DialogResult. Setting DialogResult starts the
                // close, and OnClosing would otherwise still see None and either cancel the close
                // or replace the result with the red-X fallback.
                this.messageDialogResult = messageDialogResult;
                DialogResult = dialogResult;
            };

            button.Height = 27;
            button.Width = 80;
            button.Margin = new Thickness(0, 0, 10, 0);
            return button;
        }
    }
}
