/*
 * Places modal windows as items in an ItemsControl layer inside a WPF window, removes them again,
 * and informs each window's content through IModalWindowContent after the change. The layer is
 * either the one set through SetDefaultWindowHost, which then wins for every lookup, or the
 * element named "ModalLayers" in the target window's control template. Registration looks up the
 * host through FindActiveWindow. Unregistration first tries the modal window's own visual root and
 * falls back to FindActiveWindow. ModalWindowTemplate is a DataTemplate that also carries window
 * settings, which start from the defaults declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Selroto.UI.Styles;

namespace Selroto.UI.Controls {
    /// <summary>
    /// Finds the in-window layer that hosts SelrotoModalWindow instances and adds or removes them
    /// there, then tells the content about the change.
    /// </summary>
    internal static class ModalWindowHelper {
        /// <summary>
        /// NaN is the value WPF layout treats as an automatic size when it is set on Width or
        /// Height.
        /// </summary>
        public const double DefaultWidth = Double.NaN;
        public const double DefaultHeight = Double.NaN;

        public const double DefaultMinWidth = 280;
        public const double DefaultMinHeight = 120;

        public const double DefaultMaxWidth = Double.PositiveInfinity;
        public const double DefaultMaxHeight = Double.PositiveInfinity;

        /// <summary>
        /// Process-wide host set by SetDefaultWindowHost; while it is non-null, both
        /// FindSelrotoWindowHost overloads return it and ignore any window passed in.
        /// </summary>
        private static ItemsControl defaultHost;

        /// <summary>
        /// Only SelrotoModalWindow is placed into a host; any other IModalWindow still gets the
        /// attach notice on its content.
        /// </summary>
        public static void RegisterModalWindow(IModalWindow window, IModalWindowContent windowContext) {
            if (window is SelrotoModalWindow) {
                var host = FindSelrotoWindowHost();
                // Without a host the window could not be shown; the exception also means the
                // content is never sent the attach notice.
                if (host == null) {
                    throw new Exception("Could not create a 'SelrotoModalWindow'");
                }

                host.Items.Add(window);
            }

            if (windowContext != null) {
                windowContext.ModalWindowAttached(window);
            }
        }

        public static void UnRegisterModalWindow(IModalWindow window, IModalWindowContent windowContext) {
            if (window is SelrotoModalWindow) {
                // The modal window's own visual root is tried first, so removal can still find the
                // window that shows it when FindActiveWindow would return null, for example with
                // several application windows open.
                var host = UIHelpers.GetVisualRoot((SelrotoModalWindow)window, false) as Window;
                if (host == null) {
                    host = FindActiveWindow();
                }

                var itemsControl = FindSelrotoWindowHost(host);
                // With no host found the method returns early, so the content's detach notice is
                // skipped as well.
                if (itemsControl == null) {
                    return;
                }

                // Only removes a window this host actually holds, so a repeated unregister leaves
                // the host unchanged.
                if (itemsControl.Items.Contains(window)) {
                    itemsControl.Items.Remove(window);
                }
            }

            if (windowContext != null) {
                windowContext.ModalWindowDeattached(window);
            }
        }

        public static Window FindActiveWindow() {
            if (Application.Current == null) {
                return null;
            }

            var windows = Application.Current.Windows.OfType<Window>().ToList();
            if (windows.Count() == 0) {
                return null;
            }

            // A window is returned only when the application has exactly one window, it is
            // initialized and loaded, and it is not a WindowsModalWindow; with two or more windows
            // none is picked and the result is null.
            if (windows.Count > 1) {
                return null;
            }

            var activeWindow = windows.FirstOrDefault();
            if (activeWindow != null) {
                if (!activeWindow.IsInitialized || !activeWindow.IsLoaded) {
                    return null;
                }
            }

            if (activeWindow is WindowsModalWindow) {
                return null;
            }

            return activeWindow;
        }

        public static ItemsControl FindSelrotoWindowHost(Window window) {
            if (defaultHost != null) {
                return defaultHost;
            }

            if (window == null) {
                return null;
            }

            // Looks the name up inside the window's control template, not its content; a template
            // without an ItemsControl named ModalLayers yields null.
            return window.Template.FindName("ModalLayers", window) as ItemsControl;
        }

        public static ItemsControl FindSelrotoWindowHost() {
            if (defaultHost != null) {
                return defaultHost;
            }

            return FindSelrotoWindowHost(FindActiveWindow());
        }

        public static void SetDefaultWindowHost(ItemsControl host) {
            defaultHost = host;
        }
    }

    /// <summary>
    /// Data template that also carries title, close button, resize mode, icon, style and size
    /// settings for a modal window; the constructor starts with a close button, no resizing,
    /// tool-window style, automatic width and height, a 280 by 120 minimum and no maximum.
    /// </summary>
    public class ModalWindowTemplate : DataTemplate {
        public ModalWindowTemplate() {
            HasClose = true;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            WindowType = ModalWindowType.Window;
            Width = ModalWindowHelper.DefaultWidth;
            MinWidth = ModalWindowHelper.DefaultMinWidth;
            MaxWidth = ModalWindowHelper.DefaultMaxWidth;
            Height = ModalWindowHelper.DefaultHeight;
            MinHeight = ModalWindowHelper.DefaultMinHeight;
            MaxHeight = ModalWindowHelper.DefaultMaxHeight;
        }

        public string Title { get; set; }
        public string TitleMemberPath { get; set; }

        public bool HasClose { get; set; }
        public bool KeepInCenter { get; set; }
        public string HasCloseMemberPath { get; set; }

        public ResizeMode ResizeMode { get; set; }

        public ImageSource Icon { get; set; }
        public WindowStyle WindowStyle { get; set; }
        public ModalWindowType WindowType { get; set; }

        public double Width { get; set; }
        public double Height { get; set; }

        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }

        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
    }
}
