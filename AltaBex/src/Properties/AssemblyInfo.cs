using System.Windows;

// Generic.xaml in this assembly holds the default styles of its controls (ComboBoxCustom).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
