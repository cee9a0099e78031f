namespace AeccSHPImportExportApp.Properties {
    
    
    /// <summary>
    ///   A strongly-typed settings class.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    public sealed class Settings1 : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings1 defaultInstance = ((Settings1)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings1())));
        
        public static Settings1 Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportCurrentSettingNameKey {
            get {
                return ((string)(this["ImportCurrentSettingNameKey"]));
            }
            set {
                this["ImportCurrentSettingNameKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RootPathKey {
            get {
                return ((string)(this["RootPathKey"]));
            }
            set {
                this["RootPathKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportSettingsKey {
            get {
                return ((string)(this["ImportSettingsKey"]));
            }
            set {
                this["ImportSettingsKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportQueriesKey {
            get {
                return ((string)(this["ImportQueriesKey"]));
            }
            set {
                this["ImportQueriesKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SSHPDuplicateIdentityResolutionSettingsKey {
            get {
                return ((string)(this["SSHPDuplicateIdentityResolutionSettingsKey"]));
            }
            set {
                this["SSHPDuplicateIdentityResolutionSettingsKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryImportPropertySetFromXMLKey {
            get {
                return ((string)(this["InitialDirectoryImportPropertySetFromXMLKey"]));
            }
            set {
                this["InitialDirectoryImportPropertySetFromXMLKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryGetSHPFilesKey {
            get {
                return ((string)(this["InitialDirectoryGetSHPFilesKey"]));
            }
            set {
                this["InitialDirectoryGetSHPFilesKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryOpenFeatureLineSettingsFileKey {
            get {
                return ((string)(this["InitialDirectoryOpenFeatureLineSettingsFileKey"]));
            }
            set {
                this["InitialDirectoryOpenFeatureLineSettingsFileKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryOpenPointSettingsFileKey {
            get {
                return ((string)(this["InitialDirectoryOpenPointSettingsFileKey"]));
            }
            set {
                this["InitialDirectoryOpenPointSettingsFileKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryGetFeaturesFilePathKey {
            get {
                return ((string)(this["InitialDirectoryGetFeaturesFilePathKey"]));
            }
            set {
                this["InitialDirectoryGetFeaturesFilePathKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryGetDrawingLocationKey {
            get {
                return ((string)(this["InitialDirectoryGetDrawingLocationKey"]));
            }
            set {
                this["InitialDirectoryGetDrawingLocationKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryGetCogoPointFilePathKey {
            get {
                return ((string)(this["InitialDirectoryGetCogoPointFilePathKey"]));
            }
            set {
                this["InitialDirectoryGetCogoPointFilePathKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryFileLinksOpenPathKey {
            get {
                return ((string)(this["InitialDirectoryFileLinksOpenPathKey"]));
            }
            set {
                this["InitialDirectoryFileLinksOpenPathKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryGetPropertySetFilePathKey {
            get {
                return ((string)(this["InitialDirectoryGetPropertySetFilePathKey"]));
            }
            set {
                this["InitialDirectoryGetPropertySetFilePathKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryImportSettingSetKey {
            get {
                return ((string)(this["InitialDirectoryImportSettingSetKey"]));
            }
            set {
                this["InitialDirectoryImportSettingSetKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectoryDbImportGetSettingsFileKey {
            get {
                return ((string)(this["InitialDirectoryDbImportGetSettingsFileKey"]));
            }
            set {
                this["InitialDirectoryDbImportGetSettingsFileKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitialDirectorySSHPAttsGetFromFileKey {
            get {
                return ((string)(this["InitialDirectorySSHPAttsGetFromFileKey"]));
            }
            set {
                this["InitialDirectorySSHPAttsGetFromFileKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\C3D_2016\\Survey\\SSHPSurveyDatabaseImport.csv")]
        public string SHPmportSurveyDatabaseSettingsKey {
            get {
                return ((string)(this["SHPmportSurveyDatabaseSettingsKey"]));
            }
            set {
                this["SHPmportSurveyDatabaseSettingsKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public string SHPmportSurveyDatabaseUseTranslationKey {
            get {
                return ((string)(this["SHPmportSurveyDatabaseUseTranslationKey"]));
            }
            set {
                this["SHPmportSurveyDatabaseUseTranslationKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public string SHPmportSurveyDatabaseAssignFeatureLinePSKey {
            get {
                return ((string)(this["SHPmportSurveyDatabaseAssignFeatureLinePSKey"]));
            }
            set {
                this["SHPmportSurveyDatabaseAssignFeatureLinePSKey"] = value;
            }
        }
    }
}
