/*
 * Builds a fixed tree of menu entries for the main menu and turns a chosen command string into an
 * event. The constructor checks and stores a TrioState, then creates every entry with a reference
 * back to this view model. It attaches sub-entry lists to the six docked top-level entries and
 * publishes the top-level list through MenuItems as its last step. Entries name their enabled and
 * checked conditions as strings, and FireExecuteTrioMacroCommand raises ExecuteTrioMacroCommand
 * for whatever command string it receives. Nothing in this class runs a command itself;
 * subscribers to the event do that.
 */
using System;
using System.Collections.Generic;
using Selroto.Trio.Controls.Wpf;
using Selroto.Trio.Core;
using System.Windows.Controls;

namespace Selroto.Trio.Menu.Wpf
{
    /// <summary>
    /// Holds only the menu model. It keeps no selection or open state of its own, and the code here
    /// builds the tree once, in the constructor, and never rebuilds it.
    /// </summary>
    public class MainMenuViewModel
    {
        /// <summary>
        /// Raised by FireExecuteTrioMacroCommand with this view model as the sender. If nothing has
        /// subscribed, a fired command is silently dropped.
        /// </summary>
        public event EventHandler<TrioMacroCommandEventArgs> ExecuteTrioMacroCommand;

        /// <summary>
        /// Holds the top-level entries in the order they were listed, assigned once as the final
        /// step of the constructor. The setter is private, but the value is a mutable List, so any
        /// code holding this reference can still add or remove entries.
        /// </summary>
        public IList<MenuItemViewModel> MenuItems { get; private set; }

        /// <summary>
        /// Holds the state object that the property-name strings on the entries refer to by name.
        /// It is internal, and the constructor's null check keeps it non-null once construction
        /// succeeds.
        /// </summary>
        internal TrioState TrioState { get; private set; }

        /// <summary>
        /// Requires a non-null TrioState. Every entry is created here, including the separators,
        /// and each receives this instance as its constructor argument.
        /// </summary>
        public MainMenuViewModel(TrioState trioState)
        {
            // Checked before any entry exists, so a null argument throws before any part of the
            // menu is built.
            if (trioState == null)
            {
                throw new ArgumentNullException("trioState");
            }

            // Assigned before the first entry is constructed, so TrioState is already set whenever
            // a MenuItemViewModel constructor receives this instance.
            TrioState = trioState;

            // Each top-level entry is created first and receives its SubMenuItems in a separate
            // statement. Children are also constructed with this view model, not with their parent
            // entry, so nothing here gives an entry a reference to its parent.
            var fileMenuItem = new MenuItemViewModel(this)
            {
                Header = "File",
                Dock = Dock.Left,
            };
            // Separator entries set only IsSeparator and carry no header or command. Entries that
            // set no IsEnabledTrioStatePropertyName get no enabled-state name from this code, so
            // their enabled state rests on whatever MenuItemViewModel does by default.
            fileMenuItem.SubMenuItems = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(this)
                {
                    // Header is the visible text and TrioMacroCommand a colon-separated string
                    // such as gui:open_shows. Further down, Configuration and Show Properties
                    // share the name IsSettingsEnabled, so both follow one value. Slave Mode takes
                    // its checked condition from IsInSlaveMode and its enabled condition from a
                    // separate name, AllowChangingIsInSlaveMode.
                    Header = "Open Show...",
                    TrioMacroCommand = "gui:open_shows",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Open External Playlist...",
                    TrioMacroCommand = "gui:open_playlists",
                },
                new MenuItemViewModel(this)
                {
                    Header = "New Page View...",
                    TrioMacroCommand = "gui:add_view",
                },
                new MenuItemViewModel(this)
                {
                    Header = "New Show Playlist...",
                    TrioMacroCommand = "show:create_playlist",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Configuration",
                    TrioMacroCommand = "trio:show_settings_dialog",
                    IsEnabledTrioStatePropertyName = "IsSettingsEnabled",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Show Properties",
                    TrioMacroCommand = "gui:show_settings",
                    IsEnabledTrioStatePropertyName = "IsSettingsEnabled",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Import Viz Engine Archive...",
                    TrioMacroCommand = "gui:import_viz_archive",
                    IsEnabledTrioStatePropertyName = "IsVizEngineImportEnabled",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Import Show Archive...",
                    TrioMacroCommand = "gui:show_import_dialog",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Export Show Archive...",
                    TrioMacroCommand = "gui:show_export_dialog",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Export Selected Pages Archive...",
                    TrioMacroCommand = "gui:show_export_selected_page_dialog",
                    IsEnabledTrioStatePropertyName = "IsShowSelectedPageExportEnabled",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Slave Mode",
                    TrioMacroCommand = "gui:toggle_slave_mode",
                    IsCheckedTrioStatePropertyName = "IsInSlaveMode",
                    IsEnabledTrioStatePropertyName = "AllowChangingIsInSlaveMode",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Quit",
                    TrioMacroCommand = "trio:exit",
                },
           };

            // Builds the Page menu, docked left like the other parents. In its list, Save and Save
            // As are the only entries that name an enabled condition; the rest set only a header
            // and a command.
            var pageMenuItem = new MenuItemViewModel(this)
            {
                Header = "Page",
                Dock = Dock.Left,
            };
            // Entries appear in list order, and the separators split the list into groups. Moving
            // a separator regroups the entries without changing any command string.
            pageMenuItem.SubMenuItems = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(this)
                {
                    // CanSave and CanSaveAs are separate names, so Save and Save As can be enabled
                    // independently of each other.
                    Header = "Save",
                    TrioMacroCommand = "page:save",
                    IsEnabledTrioStatePropertyName = "CanSave",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Save As...",
                    TrioMacroCommand = "page:saveas",
                    IsEnabledTrioStatePropertyName = "CanSaveAs",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Rename...",
                    TrioMacroCommand = "gui:rename_selected_page",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Change Template...",
                    TrioMacroCommand = "gui:change_template_for_selected_pages",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Refresh Linked Data",
                    TrioMacroCommand = "show:refresh_linked_data_for_selected_page",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Reimport",
                    TrioMacroCommand = "gui:reimport_selected_pages",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Delete",
                    TrioMacroCommand = "page:delete_page",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Delete All",
                    TrioMacroCommand = "show:delete_all_pages",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Save to XML...",
                    TrioMacroCommand = "gui:save_selected_pages",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Load from XML...",
                    TrioMacroCommand = "gui:append_pages_from_xml",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Print/Save Snapshot...",
                    TrioMacroCommand = "gui:print_selected_pages",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Move to Number...",
                    TrioMacroCommand = "gui:move_selected_pages_to_number",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Move with Offset...",
                    TrioMacroCommand = "gui:move_selected_pages_with_offset",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Copy to Number...",
                    TrioMacroCommand = "gui:copy_selected_pages_to_number",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Copy with Offset...",
                    TrioMacroCommand = "gui:copy_selected_pages_with_offset",
                },
            };

            // Builds the Playout menu, which holds the most enabled-state names of any submenu
            // here.
            var playoutMenuItem = new MenuItemViewModel(this)
            {
                Header = "Playout",
                Dock = Dock.Left
            };
            // Several entries share one state name. Take and Take and Read Next both use CanTake,
            // the three scroll entries all use HasReadScrollElement, and Arm Current and Unarm
            // Current both use HasReadPage. Changing one of these names in a single entry
            // therefore splits it from the others that list the same name.
            playoutMenuItem.SubMenuItems = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(this)
                {
                    // The state names are plain strings, so the compiler does not catch a
                    // misspelling here or a rename of the member they are meant to match.
                    Header = "Take",
                    TrioMacroCommand = "page:take",
                    IsEnabledTrioStatePropertyName = "CanTake",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Pause",
                    TrioMacroCommand = "page:pause",
                    IsEnabledTrioStatePropertyName = "CanPause",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Continue",
                    TrioMacroCommand = "page:continue",
                    IsEnabledTrioStatePropertyName = "CanContinue",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Out",
                    TrioMacroCommand = "page:takeout",
                    IsEnabledTrioStatePropertyName = "CanTakeOut",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Cue",
                    TrioMacroCommand = "page:cue",
                    IsEnabledTrioStatePropertyName = "CanCue",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Cue Append",
                    TrioMacroCommand = "page:cue_append",
                    IsEnabledTrioStatePropertyName = "CanCueAppend",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Take and Read Next",
                    TrioMacroCommand = "page:takenext",
                    IsEnabledTrioStatePropertyName = "CanTake",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Cleanup Channels",
                    TrioMacroCommand = "gui:cleanup_renderers",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Initialize Show on Channels",
                    TrioMacroCommand = "show:load_show",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Initialize Show on Local Preview",
                    TrioMacroCommand = "show:load_locally",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Update on Program",
                    TrioMacroCommand = "page:update",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Update on External Preview",
                    TrioMacroCommand = "page:update_preview",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Clear Program",
                    TrioMacroCommand = "trio:clear_program",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Clear External Preview",
                    TrioMacroCommand = "trio:clear_preview",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Start Scroll",
                    TrioMacroCommand = "scroll2:program_start",
                    IsEnabledTrioStatePropertyName = "HasReadScrollElement",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Stop Scroll",
                    TrioMacroCommand = "scroll2:program_stop",
                    IsEnabledTrioStatePropertyName = "HasReadScrollElement",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Continue Scroll",
                    TrioMacroCommand = "scroll2:program_continue",
                    IsEnabledTrioStatePropertyName = "HasReadScrollElement",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Arm Current",
                    TrioMacroCommand = "page:arm_current",
                    IsEnabledTrioStatePropertyName = "HasReadPage"
                },
                new MenuItemViewModel(this)
                {
                    Header = "Arm Selected",
                    TrioMacroCommand = "page:arm_selected"
                },
                new MenuItemViewModel(this)
                {
                    Header = "Unarm Current",
                    TrioMacroCommand = "page:unarm_current",
                    IsEnabledTrioStatePropertyName = "HasReadPage"
                },
                new MenuItemViewModel(this)
                {
                    Header = "Unarm All",
                    TrioMacroCommand = "page:unarm_all"
                },
                new MenuItemViewModel(this)
                {
                    Header = "Fire All",
                    TrioMacroCommand = "page:fire_all_with_take"
                }
           };

            // Builds the View menu. Most of its entries set IsCheckedTrioStatePropertyName, so
            // each can show a checked state next to its header.
            var viewMenuItem = new MenuItemViewModel(this)
            {
                Header = "View",
                Dock = Dock.Left,
            };
            // Commands is the only entry in this list that has both a checked and an enabled name.
            // Refresh Thumbnails has neither, and the other entries have a checked name only.
            viewMenuItem.SubMenuItems = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(this)
                {
                    // The command string and the checked-state name are unrelated strings, here
                    // trio:toggle_expert_mode and IsInExpertMode, so each has to be kept in step
                    // on its own.
                    Header = "Expert Mode",
                    TrioMacroCommand = "trio:toggle_expert_mode",
                    IsCheckedTrioStatePropertyName = "IsInExpertMode",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Tabfields",
                    TrioMacroCommand = "gui:toggle_tabfields_panel",
                    IsCheckedTrioStatePropertyName = "ViewTabfields",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Commands",
                    TrioMacroCommand = "gui:show_triocommands",
                    IsCheckedTrioStatePropertyName = "ViewCommands",
                    IsEnabledTrioStatePropertyName = "AllowViewCommands"
                },
                new MenuItemViewModel(this)
                {
                    Header = "Errors",
                    TrioMacroCommand = "gui:toggle_error_message_window",
                    IsCheckedTrioStatePropertyName = "ViewErrors",
                },
                new MenuItemViewModel(this)
                {
                    Header = "Running Carousels",
                    TrioMacroCommand = "gui:toggle_mse_task_list",
                    IsCheckedTrioStatePropertyName = "ViewRunningCarousels",
                },
                new MenuItemViewModel(this)
                {
                    IsSeparator = true
                },
                new MenuItemViewModel(this)
                {
                    Header = "Refresh Thumbnails",
                    TrioMacroCommand = "gui:reload_thumbnails",
                },
            };

            // Builds the Tools menu, the shortest submenu apart from Help.
            var toolsMenuItem = new MenuItemViewModel(this)
            {
                Header = "Tools",
                Dock = Dock.Left,
            };
            // Three of the four entries here name an enabled condition; TimeCode Monitor names
            // none. Trio Designer pairs IsInDesignMode for its checked state with
            // AllowChangingIsInDesignMode for its enabled state, the same two-name pattern as
            // Slave Mode and OnAir.
            toolsMenuItem.SubMenuItems = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(this)
                {
                    // The enabled names on this list, such as AllowOpeningVizArtist and
                    // AllowOpenFeedStreamer, each appear only once in the whole tree.
                    Header = "Viz Artist",
                    TrioMacroCommand = "gui:artist_mode",
                    IsEnabledTrioStatePropertyName = "AllowOpeningVizArtist"
                },
                new MenuItemViewModel(this)
                {
                    Header = "TimeCode Monitor",
                    TrioMacroCommand = "gui:show_timecode_monitor",
                },
                new MenuItemViewModel(this)
                {
                    Header = "FeedStreamer",
                    TrioMacroCommand = "gui:show_feed_streamer_moderation",
                    IsEnabledTrioStatePropertyName = "AllowOpenFeedStreamer"
                },
                new MenuItemViewModel(this)
                {
                    Header = "Trio Designer",
                    TrioMacroCommand = "gui:toggle_design_mode",
                    IsCheckedTrioStatePropertyName = "IsInDesignMode",
                    IsEnabledTrioStatePropertyName = "AllowChangingIsInDesignMode",
                },
            };

            // Builds the Help menu, the last of the six docked parents.
            var helpMenuItem = new MenuItemViewModel(this)
            {
                Header = "Help",
                Dock = Dock.Left,
            };
            // None of the Help entries names a checked or enabled condition, so this code attaches
            // no state name to any of them.
            helpMenuItem.SubMenuItems = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(this)
                {
                    // This child sets Dock to Left, which no other child entry in the tree does.
                    // The other Help children leave Dock unset.
                    Header = "View Help",
                    TrioMacroCommand = "trio:help",
                    Dock = Dock.Left,
                },
                new MenuItemViewModel(this)
                {
                    Header = "Legal Notices",
                    TrioMacroCommand = "trio:open_licences",
                },
                new MenuItemViewModel(this)
                {
                    Header = "About",
                    TrioMacroCommand = "trio:show_aboutbox",
                },
             };

            // Fixes the top-level order: the six parents in the order they were built, then OnAir.
            // OnAir has no SubMenuItems and no Dock value, and it carries its own command together
            // with checked and enabled names.
            MenuItems = new List<MenuItemViewModel>
            {
                fileMenuItem,
                pageMenuItem,
                playoutMenuItem,
                viewMenuItem,
                toolsMenuItem,
                helpMenuItem,
                new MenuItemViewModel(this)
                {
                    Header = "OnAir",
                    TrioMacroCommand = "gui:toggle_onair_mode",
                    IsCheckedTrioStatePropertyName = "IsOnAir",
                    IsEnabledTrioStatePropertyName = "AllowChangingIsOnAir",
                }
            };
        }

        /// <summary>
        /// Raises ExecuteTrioMacroCommand with the string it is given. It is internal, so only code
        /// in this assembly can call it, and it does not check the string, so null or an empty
        /// string is passed on as is.
        /// </summary>
        internal void FireExecuteTrioMacroCommand(string trioMacroCommand)
        {
            // Skips raising the event when there are no subscribers, since invoking a null
            // delegate would throw NullReferenceException.
            if (ExecuteTrioMacroCommand != null)
            {
                // The second argument is a new zero-length string array, never null. For example,
                // a call with "trio:exit" builds its arguments from "trio:exit" and an empty
                // array, and each subscriber receives this view model as the sender.
                ExecuteTrioMacroCommand(this, new TrioMacroCommandEventArgs(trioMacroCommand, new string[0]));
            }
        }

    }
}
