namespace Selroto.UI.Styles
{
    /// <summary>
    /// The resource dictionary that carries a <c>Theme</c>: the shared resources (window style,
    /// palette brushes) and the brushes of the current theme, copied into this dictionary. Setting
    /// <see cref="Theme"/> swaps the theme brushes; elements that use them as dynamic resources
    /// follow.
    /// </summary>
    public class ThemeDictionary : CombinedResourceDictionary
    {
        const string SourceFormat = "pack://application:,,,/Selroto.UI.Styles;component/Themes/{0}.xaml";

        Theme theme;
        bool loaded;

        /// <summary>
        /// Loads the shared resources and the default theme (Carbon).
        /// </summary>
        public ThemeDictionary()
            : this(true)
        {
        }

        /// <summary>
        /// With <paramref name="loadAll"/> the shared resources and the default theme are loaded at
        /// once; without it nothing is loaded until <see cref="Theme"/> is first set.
        /// </summary>
        public ThemeDictionary(bool loadAll)
        {
            if (loadAll)
                Load(Theme.Carbon);
        }

        /// <summary>
        /// The current theme; <c>Theme.Default</c> uses the Carbon brushes.
        /// </summary>
        public Theme Theme
        {
            get { return theme; }
            set
            {
                if (loaded && value == theme)
                    return;
                if (loaded)
                {
                    RemoveAllResourcesFromDictionary(GetSource(theme));
                    theme = value;
                    AddAllFromOtherResourceDictionary(GetSource(theme));
                }
                else
                {
                    Load(value);
                }
            }
        }

        void Load(Theme value)
        {
            theme = value;
            AddAllFromSources(new[] { string.Format(SourceFormat, "Shared"), GetSource(value) });
            loaded = true;
        }

        static string GetSource(Theme theme)
        {
            return string.Format(SourceFormat, theme == Theme.Steel ? "Steel" : "Carbon");
        }
    }
}
