using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// A dialog window for getting a profile password from the user
    /// </summary>
    public partial class PasswordDialog
    {
        public PasswordDialog()
        {
            InitializeComponent();
            PasswordInputBox.Focus();
        }

        /// <summary>
        /// The password that was typed
        /// </summary>
        public String Password { get; private set; }

        /// <summary>
        /// Shows the dialog box, providing the possibility to tell if the dialog is used for retries after a wrong password on exit.
        /// </summary>
        /// <param name="isThisARetry">True for retries</param>
        /// <returns>The dialog result</returns>
        public bool? ShowDialog( bool isThisARetry )
        {
            Title = isThisARetry
                        ? "Password was incorrect, please try again"
                        : "Please enter password";
            return base.ShowDialog();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Password is set only when OK is pressed; after cancelling it stays null.
            Password = this.PasswordInputBox.Password;
            Close();
        }
    }
}
