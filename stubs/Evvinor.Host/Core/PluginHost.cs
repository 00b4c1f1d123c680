// Stands in for the host program: the IPluginHost that Evvinor hands a plug-in, with the
// services behind it. The podcast database, the format and metadata services, the settings and
// the folder device do real work; the menu shows the commands a plug-in sets, the sidebar tree
// its entry and counts, the player keeps its playlist and position and raises its play, pause,
// next and stop events without playing sound, the progress list keeps the tasks and the log
// writes to the trace.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvinor.Interface.Database;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Util;

namespace Evvinor.Core
{
    public class PluginHost : IPluginHost
    {
        /// <summary>
        /// The settings come from the program's appSettings: "DefaultFolder" (the folder under
        /// which podcasts are stored; default: Evvinor in the user's music folder), "Region" and
        /// "PodcastDB" (the database file; default: Evvinor\PodcastDB.xml in the user's local
        /// application data).
        /// </summary>
        public PluginHost()
            : this(Setting("DefaultFolder", Path.Combine(UserFolder(Environment.SpecialFolder.MyMusic), "Evvinor")),
                   Setting("Region", System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName),
                   Setting("PodcastDB", Path.Combine(UserFolder(Environment.SpecialFolder.LocalApplicationData), "Evvinor", "PodcastDB.xml")))
        {
        }

        public PluginHost(string defaultFolder, string region, string podcastDBPath)
        {
            EnvironVar = new EnvironVar(defaultFolder, region);
            Evvinor.Common.Util.RegistryManager.SetRegion(region);
            PodcastDB = new PodcastDB(podcastDBPath);
            FileFormatManager = new FileFormatManager();
            MetadataManager = new MetadataManager();
            Player = new Player(FileFormatManager, MetadataManager);
            PluginTree = new PluginTree();
            MainMenu = new MainMenu();
            DeviceCenter = new DeviceCenter(Setting("DeviceFolder", null));
            ProgressManager = new ProgressManager();
            EvvinorLogger = new Logger();
            CoreDBManager = new CoreDBManager();
        }

        public IPlayerControl Player { get; private set; }
        public IPodcastDB PodcastDB { get; private set; }
        public IPluginTree PluginTree { get; private set; }
        public IMainMenu MainMenu { get; private set; }
        public IDeviceCenter DeviceCenter { get; private set; }
        public IProgressManager ProgressManager { get; private set; }
        public ILogger EvvinorLogger { get; private set; }
        public IEnvironVar EnvironVar { get; private set; }
        public IFileFormatManager FileFormatManager { get; private set; }
        public IMetadataManager MetadataManager { get; private set; }
        public ICoreDBManager CoreDBManager { get; private set; }
        public bool IsEvvinorFullMode { get; set; }

        /// <summary>
        /// Hands the message to the plug-in of that name in the tree; false when there is none.
        /// </summary>
        public bool SendPluginMessage(PluginCategoryEnum category, string pluginName, object message)
        {
            PluginTreeItem item = (PluginTreeItem)PluginTree.FindPluginTreeItem(category, pluginName);
            PluginBase plugin = item == null ? null : item.DataContext as PluginBase;
            return plugin != null && plugin.OnReceivePluginMessage(message);
        }

        private static string Setting(string name, string fallback)
        {
            string value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? fallback : Environment.ExpandEnvironmentVariables(value);
        }

        private static string UserFolder(Environment.SpecialFolder folder)
        {
            string path = Environment.GetFolderPath(folder);
            return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : path;
        }
    }

    public class EnvironVar : IEnvironVar
    {
        public EnvironVar(string defaultFolder, string region)
        {
            DefaultFolder = defaultFolder;
            Region = region;
        }

        public string DefaultFolder { get; private set; }

        public string DefaultPodcastFolder
        {
            get { return DefaultFolder + @"\Podcast"; }
        }

        public string Region { get; private set; }
    }

    public class Logger : ILogger
    {
        public void Log(string message, LogLevel level = LogLevel.DEBUG)
        {
            Trace.WriteLine(string.Format("[{0}] {1}", level, message));
        }

        public void Log(string message, int level)
        {
            Trace.WriteLine(string.Format("[{0}] {1}", level, message));
        }
    }

    public class CoreDBManager : ICoreDBManager
    {
        public string MakeArgumentForEqualStatement(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }

    /// <summary>
    /// The tasks shown in the progress list.
    /// </summary>
    public class ProgressManager : IProgressManager
    {
        private readonly ObservableCollection<ITaskProvider> _tasks = new ObservableCollection<ITaskProvider>();

        public ObservableCollection<ITaskProvider> Tasks
        {
            get { return _tasks; }
        }

        public void RegisterTask(ITaskProvider task)
        {
            if (task != null && !Tasks.Contains(task))
            {
                Tasks.Add(task);
            }
        }

        public void DeRegisterTask(ITaskProvider task)
        {
            Tasks.Remove(task);
        }
    }

    /// <summary>
    /// The main menu: one top item per category, holding the commands by header. The WPF menu
    /// is built only when a window asks for it.
    /// </summary>
    public class MainMenu : IMainMenu
    {
        private readonly List<MenuEntry> _entries = new List<MenuEntry>();
        private object _menu;

        public object Menu
        {
            get { return _menu ?? (_menu = BuildMenu()); }
        }

        public object GetMenuItem(string category, string header)
        {
            return ItemOf(Entry(category, header));
        }

        public void SetMenuCommand(string category, string header, ICommand command)
        {
            Entry(category, header).Command = command;
            Sync(category, header);
        }

        public void ShowMenuCommand(string category, string header)
        {
            SetVisible(category, header, true);
        }

        public void HideMenuCommand(string category, string header)
        {
            SetVisible(category, header, false);
        }

        /// <summary>
        /// Shows or hides an entry that exists; creates none.
        /// </summary>
        private void SetVisible(string category, string header, bool isVisible)
        {
            MenuEntry entry = _entries.Find(e => e.Category == category && e.Header == header);
            if (entry != null)
            {
                entry.IsVisible = isVisible;
                Sync(category, header);
            }
        }

        private MenuEntry Entry(string category, string header)
        {
            MenuEntry entry = _entries.Find(e => e.Category == category && e.Header == header);
            if (entry == null)
            {
                entry = new MenuEntry { Category = category, Header = header, IsVisible = true };
                _entries.Add(entry);
            }

            return entry;
        }

        private void Sync(string category, string header)
        {
            if (_menu != null)
            {
                ItemOf(Entry(category, header));
            }
        }

        private object BuildMenu()
        {
            _menu = new Menu();
            foreach (MenuEntry entry in _entries.ToArray())
            {
                ItemOf(entry);
            }

            return _menu;
        }

        private object ItemOf(MenuEntry entry)
        {
            Menu menu = (Menu)Menu;
            MenuItem categoryItem = menu.Items.OfType<MenuItem>().FirstOrDefault(i => entry.Category.Equals(i.Header));
            if (categoryItem == null)
            {
                categoryItem = new MenuItem { Header = entry.Category };
                menu.Items.Add(categoryItem);
            }

            MenuItem item = categoryItem.Items.OfType<MenuItem>().FirstOrDefault(i => entry.Header.Equals(i.Header));
            if (item == null)
            {
                item = new MenuItem { Header = entry.Header };
                categoryItem.Items.Add(item);
            }

            item.Command = entry.Command;
            item.Visibility = entry.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            return item;
        }

        private class MenuEntry
        {
            public string Category;
            public string Header;
            public ICommand Command;
            public bool IsVisible;
        }
    }

    /// <summary>
    /// A plug-in's entry in the sidebar.
    /// </summary>
    public class PluginTreeItem : IPluginTreeItem, INotifyPropertyChanged
    {
        private int _updateItemCount;
        private bool _isUsedUpdateAnimation;

        public PluginTreeItem(PluginCategoryEnum category, IPlugin plugin)
        {
            Category = category;
            DataContext = plugin;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PluginCategoryEnum Category { get; private set; }

        public object DataContext { get; private set; }

        public int UpdateItemCount
        {
            get { return _updateItemCount; }
            set { _updateItemCount = value; Changed("UpdateItemCount"); }
        }

        public bool IsUsedUpdateAnimation
        {
            get { return _isUsedUpdateAnimation; }
            set { _isUsedUpdateAnimation = value; Changed("IsUsedUpdateAnimation"); }
        }

        private void Changed(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// The sidebar's plug-ins and the one shown now.
    /// </summary>
    public class PluginTree : IPluginTree
    {
        private readonly ObservableCollection<PluginTreeItem> _items = new ObservableCollection<PluginTreeItem>();

        public ObservableCollection<PluginTreeItem> Items
        {
            get { return _items; }
        }

        public IPlugin CurrentPlugin { get; set; }

        public PluginTreeItem Add(PluginCategoryEnum category, IPlugin plugin)
        {
            PluginTreeItem item = new PluginTreeItem(category, plugin);
            Items.Add(item);
            return item;
        }

        public void GotoPlugin(IPlugin plugin)
        {
            CurrentPlugin = plugin;
        }

        public IPluginTreeItem FindPluginTreeItem(PluginCategoryEnum category, string pluginName)
        {
            foreach (PluginTreeItem item in Items)
            {
                if (item.Category == category && item.DataContext != null && item.DataContext.GetType().FullName == pluginName)
                {
                    return item;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The connected devices: the folder device when a folder is named, else none.
    /// </summary>
    public class DeviceCenter : IDeviceCenter
    {
        private readonly FolderDevice _device;

        public DeviceCenter(string deviceFolder)
        {
            _device = string.IsNullOrEmpty(deviceFolder) ? null : new FolderDevice(deviceFolder);
        }

        public event DeviceEventHandler OnDeviceConnected;

        public event DeviceEventHandler OnDeviceDisconnected;

        public IDeviceHelper GetDeviceHelper(IDevice device)
        {
            return device is FolderDevice ? new FolderDeviceHelper((FolderDevice)device) : null;
        }

        /// <summary>
        /// One menu item per device, whose command is given the device's connection.
        /// </summary>
        public System.Collections.IEnumerable GetConnectedDeviceItems(DeviceServiceEnum service, ICommand selectCommand)
        {
            return _device == null ? new object[0] : new object[] { new MenuItem { Header = _device.DisplayName, Command = selectCommand, CommandParameter = _device } };
        }
    }
}
