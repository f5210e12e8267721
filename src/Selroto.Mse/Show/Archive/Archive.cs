/*
 * Names the files found in a show archive and the kinds of items that can be imported from one.
 * The names are constants, so code that uses them has the strings compiled in and only sees a
 * changed name after it is rebuilt.
 */
using System;


namespace Selroto.Mse.Show.Archive
{
    public static class ArchiveFileNames
    {
        public const string Elements = "elements.xml";
        public const string AllPages = "all_pages.xml";
        public const string MasterTemplates = "mastertemplates.xml";
        public const string LongFiles = "longfiles.txt";
        /// <summary>
        /// Two visual archive names sit side by side with different extensions, eva and via, so
        /// code must choose between them.
        /// </summary>
        public const string Viz2Archive = "viz.eva";
        public const string Viz3Archive = "viz.via";
        public const string Playlists = "playlists.xml";
        public const string Views = "views.xml";
        public const string VtwTemplates = "vtw_templates.xml";
        public const string Databases = "databases.xml";
        public const string GlobalDatabases = "global_databases.xml";
        public const string Keymap = "keymap.xml";
        public const string Macros = "macros.xml";
        public const string Variables = "variables.xml";
        public const string Scripts = "scripts.xml";
        public const string Environment = "environment.xml";
        public const string SceneSelectors = "sceneselectors.xml";
        public const string SceneInfos = "sceneinfos.xml";
        /// <summary>
        /// Two of the names end in .txt rather than .xml: this one and the long files list.
        /// </summary>
        public const string Parameters = "parameters.txt";
    }

    /// <summary>
    /// Ten import items against nineteen file names. Playlists, for example, matches playlists.xml
    /// by name only, since no code here links an item to its file.
    /// </summary>
    public enum ImportItems
    {
        Elements,
        MasterTemplates,
        Views,
        Macros,
        Keymap,
        Scripts,
        VtwTemplates,
        Databases,
        Variables,
        Playlists
    }
}
