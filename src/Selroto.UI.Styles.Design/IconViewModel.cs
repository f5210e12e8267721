using System;
using System.Linq;

namespace Selroto.UI.Styles.Design
{
    /// <summary>
    /// One icon of the icon browser: the icon, the category it is grouped under and its display
    /// name.
    /// </summary>
    public class IconViewModel
    {
        public IconViewModel(Icon icon, string category, string name)
        {
            Icon = icon;
            Category = category;
            Name = name;
        }

        public Icon Icon { get; private set; }

        /// <summary>
        /// Grouping key of the icon list.
        /// </summary>
        public string Category { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// True when every tag occurs, ignoring case, in the name, the category or the enum name
        /// of the icon; an empty tag matches anything.
        /// </summary>
        public bool HasTags(string[] tags)
        {
            var enumName = Icon.ToString();
            return tags.All(tag =>
                Name.IndexOf(tag, StringComparison.OrdinalIgnoreCase) >= 0
                || Category.IndexOf(tag, StringComparison.OrdinalIgnoreCase) >= 0
                || enumName.IndexOf(tag, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
