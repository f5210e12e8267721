/*
 * Turns key-up events in the profile configuration into commands: Delete removes the focused item
 * and F2 renames it. The focused element's DataContext decides which of four delete commands runs.
 * DeleteAndFocus then selects and focuses the list row that takes the deleted row's place. When
 * several rows are selected, the whole selection is passed to the command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Profile.Commands;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Profile
{
    /// <summary>
    /// Handles keyboard shortcuts in the profile configuration.
    /// </summary>
    class ProfileConfigKeyboardManager : DependencyObject
    {
        internal static void ProfileConfig_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys pressed in a TextBox are left alone, so Delete and F2 edit text there.
            if (Keyboard.FocusedElement is TextBox)
            {
                return;
            }
            var elementWithFocus = Keyboard.FocusedElement as FrameworkElement;
            if (elementWithFocus != null)
            {
                switch (e.Key)
                {
                    case Key.Delete:
                        DeleteAndFocus(elementWithFocus);
                        break;

                    case Key.F2:
                        var viewmodel = elementWithFocus.DataContext as ProfileViewModel;
                        // Rename runs when the focused item is not a profile, or is a profile that
                        // is not legacy.
                        if (viewmodel == null || viewmodel.IsNotLegacyProfile)
                        {
                            Rename(elementWithFocus);
                        }
                        break;
                }
                // This runs after any key, so a focused ToggleButton takes focus back even if a
                // delete moved it to a list row.
                if (elementWithFocus is ToggleButton)
                {
                    elementWithFocus.Focus();
                }
            }
        }

        /// <summary>
        /// Removes every merged application dictionary and merges in the one loaded from uri; with
        /// no running Application it logs and changes nothing.
        /// </summary>
        private static void ApplyResourceDictionary(System.Uri uri)
        {
            if (Application.Current == null)
            {
                AppLog.Error("ProfileConfigKeyboardManager.ApplyResourceDictionary: Application.Current is null.");
                return;
            }
            Application.Current.Resources.MergedDictionaries.Clear();
            var resourceDictionary = Application.LoadComponent(uri) as ResourceDictionary;
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }

        private static void Rename(FrameworkElement elementWithFocus)
        {
            object model = elementWithFocus.DataContext;
            if (ProfileCommands.Rename.CanExecute(model))
            {
                ProfileCommands.Rename.Execute(model);
            }
        }

        /// <summary>
        /// The four type checks are independent, and each matching type runs its own delete
        /// command.
        /// </summary>
        private static void DeleteAndFocus(FrameworkElement elementWithFocus)
        {
            var pvm = elementWithFocus.DataContext as ProfileViewModel;
            if (pvm != null)
            {
                DeleteAndFocus(ProfileCommands.DeleteProfile, pvm, elementWithFocus);
            }
            var ovm = elementWithFocus.DataContext as OutputViewModel;
            if (ovm != null)
            {
                DeleteAndFocus(ProfileCommands.DeleteOutput, ovm, elementWithFocus);
            }
            var cvm = elementWithFocus.DataContext as ChannelViewModel;
            if (cvm != null)
            {
                DeleteAndFocus(ProfileCommands.DeleteChannel, cvm, elementWithFocus);
            }
            var hvm = elementWithFocus.DataContext as HandlerViewModel;
            if (hvm != null)
            {
                DeleteAndFocus(ProfileCommands.DeleteHandler, hvm, elementWithFocus);
            }
        }

        private static void DeleteAndFocus(ICommand commandToExecute, object commandParameter, FrameworkElement elementWithFocus)
        {
            // Outside a ListBox the command just runs with the single parameter.
            var listBox = VisualHelper.FindVisualAncestor<ListBox>(elementWithFocus);
            if (listBox == null)
            {
                if (commandToExecute.CanExecute(commandParameter))
                {
                    commandToExecute.Execute(commandParameter);
                }
                return;
            }
            // With several rows selected, SelectedItems replaces the focused item as parameter,
            // and the selection is not moved afterwards.
            if (listBox.SelectedItems.Count>1)
            {
                var items = listBox.SelectedItems;
                if (items != null)
                {
                    if (commandToExecute.CanExecute(items))
                    {
                        commandToExecute.Execute(items);
                    }
                }
                return;
            }
            // The index is read before deletion, so the row that slides into that slot becomes
            // selected.
            int selIdx = listBox.SelectedIndex;
            if (commandToExecute.CanExecute(commandParameter))
            {
                commandToExecute.Execute(commandParameter);
            }
            // With 5 rows and index 4, 4 rows remain, so index 3 is selected; with index 2 it
            // stays 2, which is now the next row.
            if (listBox.Items.Count - 1 < selIdx)
            {
                selIdx--;
            }
            // An emptied list (0 becomes -1) or no previous selection ends here.
            if (selIdx < 0)
            {
                return;
            }
            listBox.SelectedIndex = selIdx;
            // The container can be null when it is not generated, for example under
            // virtualization; the selection still changes but focus stays.
            var listBoxItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromIndex(selIdx);
            if (listBoxItem != null)
            {
                Keyboard.Focus(listBoxItem);
            }
        }
    }
}
