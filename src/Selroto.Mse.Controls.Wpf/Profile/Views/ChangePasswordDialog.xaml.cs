/*
 * Collects a new password and enables OK only when the typed old password equals OldPassword and
 * the new one is typed identically twice; OK stores it in NewPassword.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// A dialog window for setting a profile password
    /// </summary>
    public partial class ChangePasswordDialog
    {
        private string oldPassword;

        public ChangePasswordDialog()
        {
            InitializeComponent();
            OldPasswordInputBox.Focus();
        }

        /// <summary>
        /// The new password that is typed
        /// </summary>
        public string NewPassword { get; private set; }

        /// <summary>
        /// The current password.
        /// </summary>
        public string OldPassword
        {
            get
            {
                return this.oldPassword;
            }
            set
            {
                this.oldPassword = value;
                // An empty old password hides the old-password panel, so only the new password and
                // its confirmation are asked for.
                this.OldPassStackPanel.Visibility = value == String.Empty ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            NewPassword = this.NewPasswordInputBox.Password;
            Close();
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Runs on every change in any box; with an empty stored password the hidden, empty box
            // matches, so only new and confirmation must agree.
            OkButton.IsEnabled = ((OldPasswordInputBox.Password == this.oldPassword) && (NewPasswordInputBox.Password == ConfirmPasswordInputBox.Password));
        }
    }
}
