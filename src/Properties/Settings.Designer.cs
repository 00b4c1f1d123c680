namespace Evvinor.Plugin.Podcaster.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0" +
        ".0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int DefaultUpdateSettingCount {
            get {
                return ((int)(this["DefaultUpdateSettingCount"]));
            }
            set {
                this["DefaultUpdateSettingCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedColumns {
            get {
                return ((string)(this["SelectedColumns"]));
            }
            set {
                this["SelectedColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.ArrayList EpisodeViewColumnHeaders {
            get {
                return ((global::System.Collections.ArrayList)(this["EpisodeViewColumnHeaders"]));
            }
            set {
                this["EpisodeViewColumnHeaders"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.ArrayList EpisodeViewColumnHeaderSize {
            get {
                return ((global::System.Collections.ArrayList)(this["EpisodeViewColumnHeaderSize"]));
            }
            set {
                this["EpisodeViewColumnHeaderSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection CredURLs {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CredURLs"]));
            }
            set {
                this["CredURLs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection CredUserIDs {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CredUserIDs"]));
            }
            set {
                this["CredUserIDs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection CredUserPWDs {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CredUserPWDs"]));
            }
            set {
                this["CredUserPWDs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.ArrayList PodcastViewColumnHeader {
            get {
                return ((global::System.Collections.ArrayList)(this["PodcastViewColumnHeader"]));
            }
            set {
                this["PodcastViewColumnHeader"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.ArrayList PodcastViewColumnHeaderSize {
            get {
                return ((global::System.Collections.ArrayList)(this["PodcastViewColumnHeaderSize"]));
            }
            set {
                this["PodcastViewColumnHeaderSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
    }
}
