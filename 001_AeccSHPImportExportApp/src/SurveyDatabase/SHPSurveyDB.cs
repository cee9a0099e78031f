/*
 * Holds the per-drawing choices for resolving duplicate feature line names, point names and point
 * numbers, plus small containers that match COGO points against point group criteria. The settings
 * class reads one comma-joined string from CommandSettings when constructed, or falls back to
 * defaults. It assigns every value through its property setters, so each option setter also
 * updates its two enable flags. SaveSettings writes the same nine values back in the same order,
 * so the parse indices and the join order must stay in step. PointGroupLandXML gathers the ids of
 * COGO points whose DTMAttribute value matches one of its property values, and a static helper
 * runs that check across a list of groups.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Utilities;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace AeccSHPImportExportApp.SurveyDatabase
{
    #region DuplicateIdentityResolutionSetting
    /// <summary>
    /// Each of the three identities (feature line name, point name, point number) follows one
    /// pattern: an option string, two integers, and two flags that show which integer applies to
    /// the chosen option.
    /// </summary>
    public class DuplicateIdentityResolutionSettings : BaseViewModel
    {
        // Key for saving settings
        private const string SSHPDuplicateIdentityResolutionSettingsKey = "SSHPDuplicateIdentityResolutionSettingsKey";

        // Fields for FeatureLine
        private string _featureLineNameOption;
        private int _featureLineNameOffsetFrom;
        private int _featureLineNameSequenceFrom;
        private bool _isFeatureLineNameOffsetFromEnabled;
        private bool _isFeatureLineNameSequenceFromEnabled;

        // Fields for Point Name
        private string _pointNameOption;
        private int _pointNameOffsetFrom;
        private int _pointNameSequenceFrom;
        private bool _isPointNameOffsetFromEnabled;
        private bool _isPointNameSequenceFromEnabled;

        // Fields for Point Number
        private string _pointNumberOption;
        private int _pointNumberOffsetFrom;
        private int _pointNumberSequenceFrom;
        private bool _isPointNumberOffsetFromEnabled;
        private bool _isPointNumberSequenceFromEnabled;

        // Constructor
        public DuplicateIdentityResolutionSettings()
        {
            // Load saved settings or use defaults
            string loadedStr = (string)CommandSettings.GetValue(key: SSHPDuplicateIdentityResolutionSettingsKey, defaultValue: "", storeType: Variable.StorageType.PerDatabase);

            // An empty string means nothing has been saved for this drawing yet, because the
            // default passed to GetValue is "".
            if (string.IsNullOrEmpty(loadedStr))
            {
                // Default settings
                this.FeatureLineNameOption = "Use next number";
                // The defaults are option "Use next number" for all three identities and 100 for
                // every offset and sequence start. Saved, this gives "Use next number,Use next
                // number,Use next number,100,100,100,100,100,100".
                this.PointNumberOption = "Use next number";
                this.PointNameOption = "Use next number";
                this.PointNameOffsetFrom = 100;
                this.PointNumberOffsetFrom = 100;
                this.PointNameSequenceFrom = 100;
                this.PointNumberSequenceFrom = 100;
                this.FeatureLineNameOffsetFrom = 100;
                this.FeatureLineNameSequenceFrom = 100;
            }
            else
            {
                // Parse the saved settings string
                List<string> settings = loadedStr.Split(',').ToList();

                // The indices must follow SaveSettings' join order: 0–2 hold the option strings
                // (feature line, point number, point name), 3–6 hold the point offsets and
                // sequences, and 7–8 hold the feature line offset and sequence. Trim removes any
                // spaces around the option text.
                this.FeatureLineNameOption = settings[0].Trim();
                this.PointNumberOption = settings[1].Trim();
                this.PointNameOption = settings[2].Trim();
                this.PointNameOffsetFrom = settings[3].ToInt();
                this.PointNumberOffsetFrom = settings[4].ToInt();
                this.PointNameSequenceFrom = settings[5].ToInt();
                this.PointNumberSequenceFrom = settings[6].ToInt();
                this.FeatureLineNameOffsetFrom = settings[7].ToInt();
                this.FeatureLineNameSequenceFrom = settings[8].ToInt();
            }
        }

        // Properties for FeatureLine
        public string FeatureLineNameOption
        {
            get => _featureLineNameOption;
            set
            {
                SetProperty(ref _featureLineNameOption, value);
                // Setting the option also sets the flags: "Sequence from" enables only the
                // sequence value, "Add an offset" enables only the offset value, and "Use next
                // number" enables neither.
                switch (value)
                {
                    case "Use next number":
                        IsFeatureLineNameOffsetFromEnabled = false;
                        IsFeatureLineNameSequenceFromEnabled = false;
                        break;
                    case "Sequence from":
                        IsFeatureLineNameOffsetFromEnabled = false;
                        IsFeatureLineNameSequenceFromEnabled = true;
                        break;
                    case "Add an offset":
                        IsFeatureLineNameOffsetFromEnabled = true;
                        IsFeatureLineNameSequenceFromEnabled = false;
                        break;
                    // Any text other than the three known options turns off both flags, so a
                    // misspelled saved option behaves like "Use next number" for the enable state.
                    default:
                        IsFeatureLineNameOffsetFromEnabled = false;
                        IsFeatureLineNameSequenceFromEnabled = false;
                        break;
                }
            }
        }

        public int FeatureLineNameOffsetFrom
        {
            get => _featureLineNameOffsetFrom;
            set => SetProperty(ref _featureLineNameOffsetFrom, value);
        }

        public int FeatureLineNameSequenceFrom
        {
            get => _featureLineNameSequenceFrom;
            set => SetProperty(ref _featureLineNameSequenceFrom, value);
        }

        public bool IsFeatureLineNameOffsetFromEnabled
        {
            get => _isFeatureLineNameOffsetFromEnabled;
            set => SetProperty(ref _isFeatureLineNameOffsetFromEnabled, value);
        }

        public bool IsFeatureLineNameSequenceFromEnabled
        {
            get => _isFeatureLineNameSequenceFromEnabled;
            set => SetProperty(ref _isFeatureLineNameSequenceFromEnabled, value);
        }

        // Properties for Point Name
        public string PointNameOption
        {
            get => _pointNameOption;
            set
            {
                SetProperty(ref _pointNameOption, value);
                // The same option-to-flag mapping is used for point names.
                switch (value)
                {
                    case "Use next number":
                        IsPointNameOffsetFromEnabled = false;
                        IsPointNameSequenceFromEnabled = false;
                        break;
                    case "Sequence from":
                        IsPointNameOffsetFromEnabled = false;
                        IsPointNameSequenceFromEnabled = true;
                        break;
                    case "Add an offset":
                        IsPointNameOffsetFromEnabled = true;
                        IsPointNameSequenceFromEnabled = false;
                        break;
                    default:
                        IsPointNameOffsetFromEnabled = false;
                        IsPointNameSequenceFromEnabled = false;
                        break;
                }
            }
        }

        public int PointNameOffsetFrom
        {
            get => _pointNameOffsetFrom;
            set => SetProperty(ref _pointNameOffsetFrom, value);
        }

        public int PointNameSequenceFrom
        {
            get => _pointNameSequenceFrom;
            set => SetProperty(ref _pointNameSequenceFrom, value);
        }

        public bool IsPointNameOffsetFromEnabled
        {
            get => _isPointNameOffsetFromEnabled;
            set => SetProperty(ref _isPointNameOffsetFromEnabled, value);
        }

        public bool IsPointNameSequenceFromEnabled
        {
            get => _isPointNameSequenceFromEnabled;
            set => SetProperty(ref _isPointNameSequenceFromEnabled, value);
        }

        // Properties for Point Number
        public string PointNumberOption
        {
            get => _pointNumberOption;
            set
            {
                SetProperty(ref _pointNumberOption, value);
                // The same option-to-flag mapping is used for point numbers.
                switch (value)
                {
                    case "Use next number":
                        IsPointNumberOffsetFromEnabled = false;
                        IsPointNumberSequenceFromEnabled = false;
                        break;
                    case "Sequence from":
                        IsPointNumberOffsetFromEnabled = false;
                        IsPointNumberSequenceFromEnabled = true;
                        break;
                    case "Add an offset":
                        IsPointNumberOffsetFromEnabled = true;
                        IsPointNumberSequenceFromEnabled = false;
                        break;
                    default:
                        IsPointNumberOffsetFromEnabled = false;
                        IsPointNumberSequenceFromEnabled = false;
                        break;
                }
            }
        }

        public int PointNumberOffsetFrom
        {
            get => _pointNumberOffsetFrom;
            set => SetProperty(ref _pointNumberOffsetFrom, value);
        }

        public int PointNumberSequenceFrom
        {
            get => _pointNumberSequenceFrom;
            set => SetProperty(ref _pointNumberSequenceFrom, value);
        }

        public bool IsPointNumberOffsetFromEnabled
        {
            get => _isPointNumberOffsetFromEnabled;
            set => SetProperty(ref _isPointNumberOffsetFromEnabled, value);
        }

        public bool IsPointNumberSequenceFromEnabled
        {
            get => _isPointNumberSequenceFromEnabled;
            set => SetProperty(ref _isPointNumberSequenceFromEnabled, value);
        }

        /// <summary>
        /// Persists the current choices so that a later construction in the same drawing parses
        /// them back. The enable flags are not stored, because the option setters rebuild them on
        /// load.
        /// </summary>
        public void SaveSettings()
        {
            // The order here defines the positions read by the constructor. The option strings are
            // written verbatim, so a comma inside one would shift every later field.
            string saveStr = string.Join(",", FeatureLineNameOption,
                                                PointNumberOption,
                                                PointNameOption,
                                                PointNameOffsetFrom,
                                                PointNumberOffsetFrom,
                                                PointNameSequenceFrom,
                                                PointNumberSequenceFrom,
                                                FeatureLineNameOffsetFrom,
                                                FeatureLineNameSequenceFrom);

            // PerDatabase storage ties the settings to the current drawing rather than to the
            // user.
            CommandSettings.SetValue(key: SSHPDuplicateIdentityResolutionSettingsKey, value: saveStr, Variable.StorageType.PerDatabase);
        }
    }
    #endregion

    #region PointGroupLandXML

    /// <summary>
    /// Represents one point group and the property values that qualify a COGO point for it.
    /// Matching points are collected in CogoPtObjIdsToAddToPointGroup.
    /// </summary>
    public class PointGroupLandXML
    {
        public ObjectId PointGroupObjId { get; set; }
        public string PointGroupName { get; set; }
        public List<SurveyXProperty> SurveyXProperties { get; set; }
        /// <summary>
        /// Must be non-null before CheckSurveyXPropertiesCriteria adds to it, and SurveyXProperties
        /// must also be set, since neither is created here.
        /// </summary>
        public List<ObjectId> CogoPtObjIdsToAddToPointGroup { get; set; }

        /// <summary>
        /// Only the property name "DTMAttribute" is tested. Other names are ignored even when their
        /// value matches.
        /// </summary>
        public void CheckSurveyXPropertiesCriteria(string propName, string value, ObjectId cogoPtObjId)
        {
            if(propName == "DTMAttribute")
            {
                // The match compares only Value, with ordinal case-sensitive string equality. The
                // Name of each SurveyXProperty plays no part.
                if(SurveyXProperties.Where(p => p.Value == value).ToList().Any())
                {
                    // The Contains check keeps each point id in the list once, even when several
                    // properties or repeated calls match the same point.
                    if(!CogoPtObjIdsToAddToPointGroup.Contains(cogoPtObjId)) CogoPtObjIdsToAddToPointGroup.Add(cogoPtObjId);
                }
            }
        }

        /// <summary>
        /// Offers one property/value pair of one COGO point to every group, so a point can join
        /// several groups.
        /// </summary>
        public static void CheckPointGroupLandXML(List<PointGroupLandXML> ptGroupLandXMLs, string propName, string value, ObjectId cogoPtObjId)
        {
            // A null list is treated as "no groups" and does nothing.
            if (ptGroupLandXMLs == null) return;
            foreach (PointGroupLandXML ptGrpXML in ptGroupLandXMLs)
            {
                ptGrpXML.CheckSurveyXPropertiesCriteria(propName, value, cogoPtObjId);
            }
        }

        public static void ProcessToAddPointGroups(List<PointGroupLandXML> ptGroupLandXMLs)
        {
        }
    }

    /// <summary>
    /// A name/value pair. Only Value is read in the matching above.
    /// </summary>
    public class SurveyXProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    #endregion
}
