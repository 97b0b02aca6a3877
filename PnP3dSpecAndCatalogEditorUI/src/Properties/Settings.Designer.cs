namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public double EditPartsDialog_Size_Height {
            get {
                return ((double)(this["EditPartsDialog_Size_Height"]));
            }
            set {
                this["EditPartsDialog_Size_Height"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("640")]
        public double EditPartsDialog_Size_Width {
            get {
                return ((double)(this["EditPartsDialog_Size_Width"]));
            }
            set {
                this["EditPartsDialog_Size_Width"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SpecFileOpenPath {
            get {
                return ((string)(this["SpecFileOpenPath"]));
            }
            set {
                this["SpecFileOpenPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CatalogFileOpenPath {
            get {
                return ((string)(this["CatalogFileOpenPath"]));
            }
            set {
                this["CatalogFileOpenPath"] = value;
            }
        }
    }
}
