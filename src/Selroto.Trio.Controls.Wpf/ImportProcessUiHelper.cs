/*
 * Implements the UI helper for WPF with a multi-select open-file dialog filtered to .via archives
 * and a Yes/No question box whose answer decides whether an import goes on.
 */
using System;
using Selroto.UI.Controls;

namespace Selroto.Trio.Controls.Wpf
{
    public class ImportProcessUiHelper : IImportProcessUiHelper
    {
        public string[] ShowFileBrowser(string vizArchiveLocation)
        {
            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = "Viz Engine Archive files (*.via)|*.via|All files (*.*)|*.*",
                InitialDirectory = vizArchiveLocation ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            
            // Returns null both when the dialog is dismissed (ShowDialog gives false or null) and
            // when no file was chosen, so callers test for null rather than for an empty array.
            if (fileDialog.ShowDialog() == true && fileDialog.FileNames.Length > 0)
                return fileDialog.FileNames;
            return null;
        }

        public bool GetUserConfirmation(string message)
        {
            var result = SelrotoMessageBox.Show(
                message, 
                "Override Confirmation", 
                System.Windows.MessageBoxButton.YesNo, 
                System.Windows.MessageBoxImage.Question);

            return result == System.Windows.MessageBoxResult.Yes;
        }
    }
}
