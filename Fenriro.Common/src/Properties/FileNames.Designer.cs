namespace Fenriro.Common.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    public sealed class FileNames : global::System.Configuration.ApplicationSettingsBase {
        
        private static FileNames defaultInstance = ((FileNames)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new FileNames())));
        
        public static FileNames Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LogArchive")]
        public string ARCHIVE_DIR {
            get {
                return ((string)(this["ARCHIVE_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000")]
        public string ENCRYPTION_KEY {
            get {
                return ((string)(this["ENCRYPTION_KEY"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_partial")]
        public string PARTIAL_DIR {
            get {
                return ((string)(this["PARTIAL_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_temp")]
        public string TEMP_FILE {
            get {
                return ((string)(this["TEMP_FILE"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Latest")]
        public string LATEST_DIR {
            get {
                return ((string)(this["LATEST_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("History")]
        public string HISTORY_DIR {
            get {
                return ((string)(this["HISTORY_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SnapshotErrors")]
        public string ERROR_DIR {
            get {
                return ((string)(this["ERROR_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SnapshotResults")]
        public string RESULTS_DIR {
            get {
                return ((string)(this["RESULTS_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SnapshotChanges")]
        public string CHANGES_DIR {
            get {
                return ((string)(this["CHANGES_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SnapshotData")]
        public string DATA_DIR {
            get {
                return ((string)(this["DATA_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SnapshotRecoveryLogs")]
        public string RECOVERY_DATA {
            get {
                return ((string)(this["RECOVERY_DATA"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ChangeTrace.xml")]
        public string FILE_CONSISTENCY {
            get {
                return ((string)(this["FILE_CONSISTENCY"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Recovered Files")]
        public string RECOVERED_FILES {
            get {
                return ((string)(this["RECOVERED_FILES"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MetaDataTrace.dat")]
        public string METADATA_CONSISTENCY {
            get {
                return ((string)(this["METADATA_CONSISTENCY"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Logos")]
        public string LOGOS_DIR {
            get {
                return ((string)(this["LOGOS_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Identity")]
        public string LICENSE_DIR {
            get {
                return ((string)(this["LICENSE_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Identity.dat")]
        public string LICENSE_FILE {
            get {
                return ((string)(this["LICENSE_FILE"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemController.dat")]
        public string SYSCONTLOG {
            get {
                return ((string)(this["SYSCONTLOG"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ManagerUI.dat")]
        public string UILOG_FILE {
            get {
                return ((string)(this["UILOG_FILE"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Error.dat")]
        public string MODULE_ERRORLOG {
            get {
                return ((string)(this["MODULE_ERRORLOG"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VssLog.dat")]
        public string VSS_ERRORLOG {
            get {
                return ((string)(this["VSS_ERRORLOG"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ServiceLog.dat")]
        public string SERVICE_LOG {
            get {
                return ((string)(this["SERVICE_LOG"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileCounts.xml")]
        public string FILECOUNTS {
            get {
                return ((string)(this["FILECOUNTS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PatchesApplied")]
        public string PATCHES_DIR {
            get {
                return ((string)(this["PATCHES_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Trash")]
        public string TRASH_DIR {
            get {
                return ((string)(this["TRASH_DIR"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RDData")]
        public string MIRROR_DATA {
            get {
                return ((string)(this["MIRROR_DATA"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LS.Dat")]
        public string MIRROR_LAST {
            get {
                return ((string)(this["MIRROR_LAST"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MErr.dat")]
        public string MIRROR_ERRORS {
            get {
                return ((string)(this["MIRROR_ERRORS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Maintenance.lock")]
        public string MAINT_LOCK {
            get {
                return ((string)(this["MAINT_LOCK"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MailNotificationLog.dat")]
        public string MAIL_NOTIF_LOG {
            get {
                return ((string)(this["MAIL_NOTIF_LOG"]));
            }
            set {
                this["MAIL_NOTIF_LOG"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CMDB.dat")]
        public string CMDB_FILE {
            get {
                return ((string)(this["CMDB_FILE"]));
            }
            set {
                this["CMDB_FILE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SyncDrive.xml")]
        public string SYNCLOG {
            get {
                return ((string)(this["SYNCLOG"]));
            }
            set {
                this["SYNCLOG"] = value;
            }
        }
    }
}
