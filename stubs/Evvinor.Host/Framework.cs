// Stands in for the host program: the plug-in framework that Evvinor loads plug-ins through.
using System;
using System.Collections.Generic;
using System.Windows;
using Evvinor.Interface.Database;
using Evvinor.Interface.Device;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Util;

namespace Evvinor.Interface.Framework
{
    public enum PluginCategoryEnum
    {
        Multimedia,
        Service
    }

    public interface IPlugin
    {
        IPluginHost PluginHost { get; }
    }

    public interface IPluginHost
    {
        IPlayerControl Player { get; }

        IPodcastDB PodcastDB { get; }

        IPluginTree PluginTree { get; }

        IMainMenu MainMenu { get; }

        IDeviceCenter DeviceCenter { get; }

        IProgressManager ProgressManager { get; }

        ILogger EvvinorLogger { get; }

        IEnvironVar EnvironVar { get; }

        IFileFormatManager FileFormatManager { get; }

        IMetadataManager MetadataManager { get; }

        ICoreDBManager CoreDBManager { get; }

        bool IsEvvinorFullMode { get; }

        bool SendPluginMessage(PluginCategoryEnum category, string pluginName, object message);
    }

    /// <summary>
    /// What every plug-in shares: its host, its name and icons, its main view and the calls by
    /// which the host loads, asks and ends it.
    /// </summary>
    public abstract class PluginBase : IPlugin, IDisposable
    {
        protected PluginBase(IPluginHost pluginHost)
        {
            PluginHost = pluginHost;
        }

        public IPluginHost PluginHost { get; private set; }

        public string PluginName { get; set; }

        public string PluginTreeIconPath { get; set; }

        public string PluginTreeSelectedIconPath { get; set; }

        public FrameworkElement MainView { get; set; }

        public string StatusBarMessage { get; set; }

        public virtual void LoadPlugin()
        {
        }

        public virtual void UnloadPlugin()
        {
        }

        public virtual bool OnReceivePluginMessage(object param)
        {
            return false;
        }

        public virtual bool IsReadyToClose()
        {
            return true;
        }

        public virtual void DragOver(object dropInfo)
        {
        }

        public virtual void Drop(object dropInfo)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public static class HostMenuExtensions
    {
        public static System.Windows.Controls.MenuItem GetCategorySubMenu(this IMainMenu mainMenu, string category, string header)
        {
            return (System.Windows.Controls.MenuItem)mainMenu.GetMenuItem(category, header);
        }

        public static System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.MenuItem> GetConnectedDeviceMenuItems(
            this IDeviceCenter deviceCenter, DeviceServiceEnum service, System.Windows.Input.ICommand selectCommand)
        {
            System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.MenuItem> items =
                new System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.MenuItem>();
            foreach (object item in deviceCenter.GetConnectedDeviceItems(service, selectCommand))
            {
                items.Add((System.Windows.Controls.MenuItem)item);
            }

            return items;
        }
    }

    /// <summary>
    /// Marks a plug-in that drives the host's player.
    /// </summary>
    public interface IPlayerControlFramework
    {
        IPlayerControl Player { get; }
    }

    /// <summary>
    /// A plug-in's entry in the host's sidebar, with its count badge and busy animation.
    /// </summary>
    public interface IPluginTreeItem
    {
        object DataContext { get; }

        int UpdateItemCount { get; set; }

        bool IsUsedUpdateAnimation { get; set; }
    }

    public interface IPluginTree
    {
        IPlugin CurrentPlugin { get; }

        void GotoPlugin(IPlugin plugin);

        IPluginTreeItem FindPluginTreeItem(PluginCategoryEnum category, string pluginName);
    }

    /// <summary>
    /// Data that a drag out of a plug-in carries about where it came from.
    /// </summary>
    public interface IDragInfoObject
    {
        EContentsType DragContentsType { get; }

        DragFromType DragFrom { get; }
    }

    /// <summary>
    /// Dragged data that completes itself on the target and reports the files it registered.
    /// </summary>
    public interface IDropCallBackObject
    {
        Action<IEnumerable<string>> FileRegisterCallback { get; set; }

        void DoDrop();
    }

    public enum EContentsType
    {
        RECORDING
    }

    public enum DragFromType
    {
        PODCASTER
    }
}
