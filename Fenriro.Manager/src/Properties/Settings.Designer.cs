namespace Fenriro.Manager.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForUpdates {
            get {
                return ((bool)(this["CheckForUpdates"]));
            }
            set {
                this["CheckForUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DownloadSourceCode {
            get {
                return ((string)(this["DownloadSourceCode"]));
            }
            set {
                this["DownloadSourceCode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/01/2000 00:00:00")]
        public global::System.DateTime InstallTimeStamp {
            get {
                return ((global::System.DateTime)(this["InstallTimeStamp"]));
            }
            set {
                this["InstallTimeStamp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/01/2000 00:00:00")]
        public global::System.DateTime LastBackupOverdueReminder {
            get {
                return ((global::System.DateTime)(this["LastBackupOverdueReminder"]));
            }
            set {
                this["LastBackupOverdueReminder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/01/2000 00:00:00")]
        public global::System.DateTime LastCheckForUpdates {
            get {
                return ((global::System.DateTime)(this["LastCheckForUpdates"]));
            }
            set {
                this["LastCheckForUpdates"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/01/1770 00:00:00")]
        public global::System.DateTime LastSuccessfulCommAttempt2 {
            get {
                return ((global::System.DateTime)(this["LastSuccessfulCommAttempt2"]));
            }
            set {
                this["LastSuccessfulCommAttempt2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SendErrorUsageReports {
            get {
                return ((bool)(this["SendErrorUsageReports"]));
            }
            set {
                this["SendErrorUsageReports"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowBackupCompletedToolTip {
            get {
                return ((bool)(this["ShowBackupCompletedToolTip"]));
            }
            set {
                this["ShowBackupCompletedToolTip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowStillRunningToolTip {
            get {
                return ((bool)(this["ShowStillRunningToolTip"]));
            }
            set {
                this["ShowStillRunningToolTip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UniqueID {
            get {
                return ((string)(this["UniqueID"]));
            }
            set {
                this["UniqueID"] = value;
            }
        }
    }
}
