/*
 * Hosts the Podcaster plug-in in a window. The constructor registers the plug-in under Multimedia
 * in the host's plug-in tree, makes it current, binds the tree and the host's menu to the window
 * and then loads it. Drags and drops on the tree go to the plug-in through a drop info, and the
 * effects it sets are handed back to WPF. Closing is cancelled until the plug-in reports it is
 * ready, and then it is unloaded and disposed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Evvinor.Core;
using Evvinor.Interface.Framework;

namespace PodcasterHost
{
    /// <summary>
    /// A short host: it creates the stand-in host and the plug-in, loads it and shows its view.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly PluginHost _host = new PluginHost();
        private readonly Evvinor.Plugin.Podcaster.Podcaster _plugin;

        public MainWindow()
        {
            InitializeComponent();

            _plugin = new Evvinor.Plugin.Podcaster.Podcaster(_host);
            // These casts need the host's own PluginTree and MainMenu classes behind the
            // properties; any other implementation throws InvalidCastException.
            PluginTree tree = (PluginTree)_host.PluginTree;
            tree.Add(PluginCategoryEnum.Multimedia, _plugin);
            tree.CurrentPlugin = _plugin;
            ui_pluginTreeView.ItemsSource = tree.Items;
            ui_menu.Content = ((MainMenu)_host.MainMenu).Menu;

            _plugin.LoadPlugin();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Item containers are generated during layout, so index 0 is selected here rather than
            // in the constructor. Index 0 is the only entry added.
            TreeViewItem item = (TreeViewItem)ui_pluginTreeView.ItemContainerGenerator.ContainerFromIndex(0);
            item.IsSelected = true;
            ui_pluginView.Content = _plugin.MainView;
        }

        /// <summary>
        /// Data dragged over the plug-in's entry is offered to the plug-in.
        /// </summary>
        private void PluginTree_DragOver(object sender, DragEventArgs e)
        {
            GongSolutions.Wpf.DragDrop.DropInfo info = new GongSolutions.Wpf.DragDrop.DropInfo(e.Data, true);
            _plugin.DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private void PluginTree_Drop(object sender, DragEventArgs e)
        {
            GongSolutions.Wpf.DragDrop.DropInfo info = new GongSolutions.Wpf.DragDrop.DropInfo(e.Data, false);
            _plugin.Drop(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_plugin.IsReadyToClose())
            {
                e.Cancel = true;
                return;
            }

            _plugin.UnloadPlugin();
            _plugin.Dispose();
        }
    }
}
