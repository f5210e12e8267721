using System.Windows;

// Themes/Generic.xaml of this assembly holds the fallback theme brushes.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
