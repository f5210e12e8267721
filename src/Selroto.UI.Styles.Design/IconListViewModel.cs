/*
 * Builds a grouped, filterable list of icons from the Icon enum and keeps the user's view layout
 * (grid or list, large or small) in the current user's registry. BuildIconLibrary turns each enum
 * field into an IconViewModel and wraps the items in a ListCollectionView that is grouped by
 * Category and filtered by FilterIcon. Setting FilterText splits it into tags and refreshes that
 * view, so FilterIcon runs again for each item. The view flags notify through SetProperty and call
 * SaveSettings when they change. LoadSettings reads them back once, during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Data;
using System.Reflection;

namespace Selroto.UI.Styles.Design
{
    public class IconListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// LoadSettings and SaveSettings both open this subkey under HKEY_CURRENT_USER, and
        /// SaveSettings creates it on the first write.
        /// </summary>
        const string registryKey = @"Software\[selroto]\UX\DesginerIntegration\Icons";
        bool isGridView;
        bool isLargeView;
        /// <summary>
        /// Stays null until FilterText first changes, so FilterIcon lets every icon through until
        /// then.
        /// </summary>
        string[] filterTags;

        public IconListViewModel()
        {
            BuildIconLibrary();
            LoadSettings();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ListCollectionView ListView
        {
            get;
            private set;
        }

        public bool IsGridView
        {
            get { return isGridView; }
            set 
            {
                if (SetProperty(ref isGridView, value, "IsGridView"))
                    SaveSettings();
            }
        }

        bool isListView = true;
        public bool IsListView
        {
            get { return isListView; }
            set 
            { 
                if (SetProperty(ref isListView, value, "IsListView"))
                    SaveSettings();
            }
        }

        bool isSmallView = true;
        public bool IsSmallView
        {
            get { return isSmallView; }
            set 
            {
                if (SetProperty(ref isSmallView, value, "IsSmallView"))
                    SaveSettings();
            }
        }
        public bool IsLargeView
        {
            get { return isLargeView; }
            set 
            {
                if (SetProperty(ref isLargeView, value, "IsLargeView"))
                    SaveSettings();
            }
        }

        string filterText = string.Empty;
        public string FilterText
        {
            get { return filterText; }
            set 
            {
                if (SetProperty(ref filterText, value, "FilterText"))
                {
                    // Splitting on single spaces keeps empty entries: "arrow  left" gives
                    // ["arrow", "", "left"], and empty text gives one empty tag rather than an
                    // empty array.
                    filterTags = filterText.Trim().Split(' ').ToArray();
                    ListView.Refresh();
                }
            }
        }

        /// <summary>
        /// Returns false and sends no notification when the value is unchanged (object.Equals also
        /// copes with nulls), which stops the setters from rewriting the registry when nothing
        /// changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (object.Equals(field, value))
                return false;

            field = value;
            NotifyProperty(propertyName);

            return true;
        }

        protected void NotifyProperty(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        void BuildIconLibrary()
        {
            var iconList = new List<IconViewModel>();

            var enumType = typeof(Icon);
            var icons = enumType.GetEnumValues().OfType<Icon>().ToList();
            // Starts at 1, so the first value returned by GetEnumValues (sorted by value) is left
            // out of the library.
            for (int i = 1; i < icons.Count; i++)
            {
                var icon = icons[i];
                var name = icon.ToString();

                var field = enumType.GetField(name);
                // A Description attribute, when present, replaces the enum name as the display
                // name. Without a Category attribute the icon goes into the empty-named group.
                var descriptionAttribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (descriptionAttribute != null)
                    name = descriptionAttribute.Description;

                var category = string.Empty;
                var categoryAttribute = Attribute.GetCustomAttribute(field, typeof(CategoryAttribute)) as CategoryAttribute;
                if (categoryAttribute != null)
                    category = categoryAttribute.Category;

                iconList.Add(new IconViewModel(icon, category.Trim(), name.Trim()));
            }

            ListView = new ListCollectionView(iconList);
            ListView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            ListView.Filter = FilterIcon;
        }


        private void LoadSettings()
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(registryKey, true);
                if (key == null)
                    return;

                // Only ViewSize and ViewMode are stored, as 0 or 1, and the small and list flags
                // are rebuilt as their negations. A missing value reads as 0, and a non-int value
                // throws into the catch, which keeps the defaults.
                isLargeView = Convert.ToBoolean((int)key.GetValue("ViewSize", 0));
                isSmallView = !isLargeView;

                IsGridView = Convert.ToBoolean((int) key.GetValue("ViewMode", 0));
                isListView = !isGridView;

                key.Dispose();
            }
            catch
            {
                // Load default settings
            }
        }

        private void SaveSettings()
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(registryKey, true);

                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(registryKey);
                    if (key == null)
                        return;
                }

                // Only IsLargeView and IsGridView are written, and IsSmallView and IsListView are
                // derived from them on the next load.
                key.SetValue("ViewSize", Convert.ToInt32(IsLargeView));
                key.SetValue("ViewMode", Convert.ToInt32(IsGridView));
                key.Dispose();
            }
            catch
            {
                // Something bad happened. Hope the user still have a registry to store the settings in
            }
        }

        private bool FilterIcon(object item)
        {
            if (filterTags == null || filterTags.Length == 0)
                return true;

            var icon = (IconViewModel)item;
            return icon.HasTags(filterTags);
        }
    }
}
