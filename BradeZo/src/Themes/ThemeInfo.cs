using System.Windows;

// The default styles of the shell's own controls (FButton, MultiComboBox, BulletCheckBox) are in
// this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
