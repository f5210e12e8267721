/*
 * Abstracts a modal dialog so callers can set its sizing, chrome, title and close-button options,
 * follow its Closing and Closed events and read DialogResult without depending on the hosting
 * type. WindowType reports which ModalWindowType hosts it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Selroto.UI.Controls
{
    public interface IModalWindow
    {
        event CancelEventHandler Closing;
        event EventHandler Closed;

        bool? DialogResult { get; set; }

        string Title { get; set; }

        /// <summary>
        /// In WindowsModalWindow, false hides the close button and blocks user closes until
        /// DialogResult is set.
        /// </summary>
        bool HasClose { get; set; }

        bool KeepInCenter { get; set; }

        ResizeMode ResizeMode { get; set; }

        ImageSource Icon { get; set; }

        WindowStyle WindowStyle { get; set; }

        ModalWindowType WindowType { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        double MinWidth { get; set; }

        double MaxWidth { get; set; }

        double MinHeight { get; set; }

        double MaxHeight { get; set; }

        bool? ShowDialog();

        void Show();

        void Close();
    }
}
