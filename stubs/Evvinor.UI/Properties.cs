// Stands in for the host program: the theme of the Evvinor.UI controls lives in this assembly.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
