using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace Selroto.UI.Styles
{
    /// <summary>
    /// INTERNAL USE ONLY
    /// This class holds the <c>ThemeDictionary</c> state used by <c>ThemeManager</c>.
    /// It can be created for the application resources, a FrameworkElement
    /// or a given ResourceDictionary.
    /// </summary>
    class InternalThemeManager : INotifyPropertyChanged
    {
        /// <summary>
        /// The ResourceDictionary to find the ThemeDictionary to manipulate
        /// </summary>
        readonly ResourceDictionary rootResourceDictionary;

        /// <summary>
        /// The current styledictionary. Default the one merged into the root dictionary.
        /// </summary>
        ThemeDictionary currentStyleDictionary;

        /// <summary>
        /// Event to fire when property changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructs a default new ThemeManager with the default root <c>ResourceDictionary</c>
        /// </summary>
        public InternalThemeManager() : this(Application.Current.Resources)
        {

        }

        /// <summary>
        /// Constructs a new ThemeManager. If provided element is a window its style
        /// is bound to the window style resource.
        /// </summary>
        /// <param name="root">The element whose resources are managed.</param>
        public InternalThemeManager(FrameworkElement root) : this(root.Resources)
        {
            // A resource reference rather than a one-time lookup, so the window style follows
            // whichever dictionary currently supplies the SelrotoWindow key.
            if(root is Window)
            {
                (root as Window).SetResourceReference(Window.StyleProperty, "SelrotoWindow");
            }
        }

        /// <summary>
        /// Constructs a new <c>ThemeManager</c> for given <c>ResourceDictionary</c>
        /// </summary>
        public InternalThemeManager(ResourceDictionary rootResources) {
            rootResourceDictionary = rootResources;
            // The root must be assigned first, because FindCurrentTheme reads and modifies it.
            FindCurrentTheme();
        }

        /// <summary>
        /// The current Theme for the root.
        /// </summary>
        public Theme Theme { get { return currentStyleDictionary.Theme; } set {
                // Assigning the current theme again changes nothing and raises no event.
                if (value == currentStyleDictionary.Theme) return;
                currentStyleDictionary.Theme = value;
                OnPropertyChanged("Theme");
            } }

        /// <summary>
        /// Removes the merged theme dictionaries from the given element.
        /// </summary>
        /// <param name="root">The element to remove the theme dictionaries from.</param>
        internal static void RemoveThemeDictionary(FrameworkElement root)
        {
            // ToList takes a snapshot, because removing from MergedDictionaries while enumerating
            // it would throw.
            foreach (var d in root.Resources.MergedDictionaries.Where(r => r is ThemeDictionary).ToList())
            {
                root.Resources.MergedDictionaries.Remove(d);
            }
        } 
        
        private void OnPropertyChanged(string propertyName)
        {
            // The local copy means a handler removed after the null check cannot lead to a call on
            // null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Finds the current <c>ThemeDictionary</c> or constructs a new one.
        /// </summary>
        private void FindCurrentTheme()
        {
            if(rootResourceDictionary is ThemeDictionary)
            {
                currentStyleDictionary = (ThemeDictionary)rootResourceDictionary;
            }
            else
            {
                // Only the first merged ThemeDictionary is used, and this is null when there is
                // none.
                currentStyleDictionary = rootResourceDictionary.MergedDictionaries.OfType<ThemeDictionary>().FirstOrDefault();
            }
            if (currentStyleDictionary == null)
            {
                CreateAndAddDefaultStyleDictionary();
                // Runs after the new dictionary exists, because the Theme setter dereferences it.
                TryFindAndReplaceMergedStyles();
            }
            if (currentStyleDictionary is DesignTimeThemeDictionary)
            {
                // Replace the design time dictionary, keeping its theme.
                var theme = currentStyleDictionary.Theme;
                // The replacement is appended at the end of the merged list, so it moves after any
                // other merged dictionaries.
                rootResourceDictionary.MergedDictionaries.Remove(currentStyleDictionary);
                CreateAndAddDefaultStyleDictionary();
                // Set on the dictionary directly rather than through the setter, so no
                // PropertyChanged is raised.
                currentStyleDictionary.Theme = theme;
            }
        }

        /// <summary>
        /// Creates a new <c>ThemeDictionary</c> and adds it to the <c>MergedDictionaries</c>.
        /// Should only be used if non are found.
        /// </summary>
        private void CreateAndAddDefaultStyleDictionary()
        {
            var styleDictionary = new ThemeDictionary();
            rootResourceDictionary.MergedDictionaries.Add(styleDictionary);
            currentStyleDictionary = styleDictionary;
        }
        /// <summary>
        /// Tries to find merged Selroto Styles and replace them with a <c>ThemeDictionary</c>.
        /// Intented use case is to avoid manual editing of merged styles.
        /// </summary>
        private void TryFindAndReplaceMergedStyles()
        {
            // ToList lets the loop remove matches from the same collection it came from.
            var selrotoDicts =  rootResourceDictionary.MergedDictionaries.Where(rd => rd.Source != null && rd.Source.ToString().Contains("Selroto.UI.Styles.")).ToList();
            bool foundTheme = false;
            foreach (var vd in selrotoDicts)
            {
                // The first dictionary naming a theme decides it, and every match is removed
                // either way. A source containing both names ends as Steel, which is checked
                // second.
                if(!foundTheme)
                {
                    if(vd.Source.ToString().Contains("Carbon"))
                    {
                        Theme = Theme.Carbon;
                        foundTheme = true;
                    }
                    if (vd.Source.ToString().Contains("Steel"))
                    {
                        Theme = Theme.Steel;
                        foundTheme = true;
                    }
                }
                rootResourceDictionary.MergedDictionaries.Remove(vd);
            }

        }
    }
}
