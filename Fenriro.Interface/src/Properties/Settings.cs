/*
 * Typed per-user preferences for the item view modes and for showing excluded items, built on
 * ApplicationSettingsBase. Each property reads or writes the setting of the same name through the
 * base indexer and casts it to bool. The DefaultSettingValue attribute supplies the value used
 * until the user saves another.
 */
namespace Fenriro.Interface.Properties
{
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One shared instance wrapped by ApplicationSettingsBase.Synchronized; every caller of
        /// Default gets this same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        /// <summary>
        /// DetailsViewMode and ShowExcludedItems default to true and the other view modes to false;
        /// nothing here keeps the view-mode flags mutually exclusive.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ListViewMode {
            get {
                return ((bool)(this["ListViewMode"]));
            }
            set {
                // Setters change the value in memory only; it reaches the user's configuration
                // when ApplicationSettingsBase.Save is called.
                this["ListViewMode"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DetailsViewMode {
            get {
                return ((bool)(this["DetailsViewMode"]));
            }
            set {
                this["DetailsViewMode"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LargeIconsViewMode {
            get {
                return ((bool)(this["LargeIconsViewMode"]));
            }
            set {
                this["LargeIconsViewMode"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SmalIconsViewMode {
            get {
                // The key string must match the property name exactly, spelling included, or the
                // indexer lookup fails.
                return ((bool)(this["SmalIconsViewMode"]));
            }
            set {
                this["SmalIconsViewMode"] = value;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowExcludedItems {
            get {
                return ((bool)(this["ShowExcludedItems"]));
            }
            set {
                this["ShowExcludedItems"] = value;
            }
        }
    }
}
