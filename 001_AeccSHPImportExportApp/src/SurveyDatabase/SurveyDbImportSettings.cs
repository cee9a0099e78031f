/*
 * Holds the options for importing a survey database into the active drawing, and turns an optional
 * CSV translation file into lookup tables for layers, feature line styles and sites.
 * SurveyDbImportSettings loads its checkbox states and translation file path from per-profile
 * command settings when it is built, and proposes an import event name for the drawing.
 * SaveCheckBoxSettings and the browse command write values back. GetsurveyImportMappngs builds a
 * SurveyImportMappings, which parses the file once in its constructor. Callers then query GetLayer
 * and GetStyleAndSite for each survey figure; when no row matches, the figure keeps its own layer
 * and site and gets the first feature line style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Exception = System.Exception;
using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp.SurveyDatabase
{
   /// <summary>
   /// Every settable property goes through SetProperty from BaseViewModel, so the UI binds to these
   /// fields rather than reading settings storage directly.
   /// </summary>
   public class SurveyDbImportSettings : BaseViewModel
   {
      public const string SHPmportSurveyDatabaseSettingsKey = "SHPmportSurveyDatabaseSettingsKey";
      public const string SHPImportSurveyDatabaseUseTranslationKey = "SHPmportSurveyDatabaseUseTranslationKey";
      public const string SHPImportSurveyDatabaseAssignFeatureLinePSKey = "SHPmportSurveyDatabaseAssignFeatureLinePSKey";
      /// <summary>
      /// These three strings fill DuplicateNameOptions in this order for the duplicate-name choice.
      /// </summary>
      public const string UseNextNumber = "Use next number";
      public const string SequenceFrom = "Sequence from";
      public const string AddAnOffset = "Add an offset";

      private bool _useTranslationFile;
      private bool _assignFeatureLinePropertySetData;
      private string _importEventName;
      private string _translationFile;
      private DuplicateIdentityResolutionSettings _dupIdResolutionSettings;

      public bool UseTranslationFile
      {
         get { return _useTranslationFile; }
         set { SetProperty(ref _useTranslationFile, value); }
      }

      public bool AssignFeatureLinePropertySetData
      {
         get { return _assignFeatureLinePropertySetData; }
         set { SetProperty(ref _assignFeatureLinePropertySetData, value); }
      }

      public string ImportEventName
      {
         get { return _importEventName; }
         set { SetProperty(ref _importEventName, value); }
      }

      public string TranslationFile
      {
         get { return _translationFile; }
         set { SetProperty(ref _translationFile, value); }
      }

      public DuplicateIdentityResolutionSettings DupIdResolutionSettings
      {
         get { return _dupIdResolutionSettings; }
         set { SetProperty(ref _dupIdResolutionSettings, value); }
      }

      public List<string> ExistingImportEventNames { get; set; }
      public SHPDwgInfo DWGImportInformation { get; set; }
      public List<string> DuplicateNameOptions { get; set; }

      public SurveyDbImportSettings()
      {
         DuplicateNameOptions = new List<string> {UseNextNumber, SequenceFrom, AddAnOffset};

         // Each value is stored as a string; the literal here is only used when nothing has been
         // stored yet for this profile.
         TranslationFile = (string)CommandSettings.GetValue(SHPmportSurveyDatabaseSettingsKey, @"C:\C3D_2016\Survey\SSHPSurveyDatabaseImport.csv", Variable.StorageType.PerProfile);
         // The flags are saved with bool.ToString(), which gives "True" or "False", so they are
         // lower-cased before comparing with "true".
         UseTranslationFile = ((string)CommandSettings.GetValue(SHPImportSurveyDatabaseUseTranslationKey, "false", Variable.StorageType.PerProfile)).ToLower() == "true";
         AssignFeatureLinePropertySetData = ((string)CommandSettings.GetValue(SHPImportSurveyDatabaseAssignFeatureLinePSKey, "false", Variable.StorageType.PerProfile)).ToLower() == "true";

         // Needs an open active document, because its name selects the per-drawing import
         // information.
         var doc = Application.DocumentManager.MdiActiveDocument;
         DWGImportInformation = SHPDwgInfo.GetInstance(doc.Name);
         ExistingImportEventNames = DWGImportInformation.ImportEvents.SHPImportEventsCollection.Select(n => n.ImportEventName).ToList();
         // Passes the base name from resources together with the event names already used in this
         // drawing to produce the proposed name.
         ImportEventName = Resources.Survey_Database_Import_Event_.CheckNameAndIncrement(ExistingImportEventNames);
         DupIdResolutionSettings = new DuplicateIdentityResolutionSettings();
      }

      #region Methods

      public SurveyImportMappings GetsurveyImportMappngs()
      {
         // An empty path makes the SurveyImportMappings constructor return with empty lists, so
         // when the checkbox is off every lookup falls back to the figure's own values.
         return !UseTranslationFile ? new SurveyImportMappings("", AssignFeatureLinePropertySetData) : new SurveyImportMappings(TranslationFile, AssignFeatureLinePropertySetData);
      }

      /// <summary>
      /// The translation file path is not written here; OnOpenFile stores it as soon as the user
      /// picks a file.
      /// </summary>
      public void SaveCheckBoxSettings()
      {
         // The storage types here match the per-profile storage used when these values
         // are read in the constructor.
         CommandSettings.SetValue(SHPImportSurveyDatabaseUseTranslationKey, UseTranslationFile.ToString(), Variable.StorageType.PerProfile);
         CommandSettings.SetValue(SHPImportSurveyDatabaseAssignFeatureLinePSKey, AssignFeatureLinePropertySetData.ToString(), Variable.StorageType.PerProfile);
      }

      #endregion
      #region Browse
      private RelayCommand _openFile;
      public ICommand OpenFile
      {
         // Created once on first access; the command parameter is ignored.
         get { return _openFile ?? (_openFile = new RelayCommand(param => OnOpenFile())); }
      }

      private void OnOpenFile()
      {
         try
         {
            var settingsFile = GetSettingsFile();

            // A cancelled dialog or an error returns null, which leaves both the current path and
            // the stored value unchanged.
            if (!String.IsNullOrEmpty(settingsFile))
            {
               TranslationFile = settingsFile;
               CommandSettings.SetValue(SHPmportSurveyDatabaseSettingsKey, TranslationFile, Variable.StorageType.PerProfile);
            }
         }
         catch (Exception ex)
         {
            C3DRUtilities.WriteErrorMessage("OnOpenFile", ex.Message);
         }
      }

      /// <summary>
      /// Returns the chosen full path, or null on cancel or exception; exceptions are reported on
      /// the editor command line. The dialog's start folder is read from and saved under the same
      /// key, so the next browse opens where the last file was found.
      /// </summary>
      private static string GetSettingsFile()
      {
         try
         {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
               openFileDialog.Title = Properties.Resources.Open_Import_Survey_Database_Setting_File;
               openFileDialog.Filter = Properties.Resources.CSV_files_csvcsvAll_files_;

               openFileDialog.GetInitialDirectoryAndApply(CommandSettings.InitialDirectoryDbImportGetSettingsFileKey);

               System.Windows.Forms.DialogResult dialogResult = openFileDialog.ShowDialog();

               if (dialogResult == System.Windows.Forms.DialogResult.OK)
               {
                  openFileDialog.SaveInitialDirectory(CommandSettings.InitialDirectoryDbImportGetSettingsFileKey, System.IO.Path.GetDirectoryName(openFileDialog.FileName));
                  return openFileDialog.FileName; //full path with filename
               }
            }
         }
         catch (Exception e)
         {
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + e.Message);
         }
         return null;
      }

      #endregion
   }

   /// <summary>
   /// Layer rows and style rows come from separate sections of the same file and are searched
   /// independently.
   /// </summary>
   public class SurveyImportMappings
   {
      public List<SurveyImportMapping> LayerMappings { get; }
      public List<SurveyImportMapping> StyleMappings { get; set; }
      public bool AssignFeatureLinePropertySet { get; set; }
      public List<StyleItem> FeatureLineStyles { get; set; }

      /// <summary>
      /// A line starting with "%section,Styles" or "%section,Layers" switches the target list, and
      /// the line after it is dropped as a heading. Other lines split on commas into source name,
      /// target name and site. Example: "%section,Layers", then a heading, then "EP,EDGE" adds {EP,
      /// EDGE, null} to LayerMappings. Rows before any section line go to neither list.
      /// </summary>
      public SurveyImportMappings(string pathAndFileName, bool assignFLPropSet)
      {
         LayerMappings = new List<SurveyImportMapping>();
         StyleMappings = new List<SurveyImportMapping>();
         AssignFeatureLinePropertySet = assignFLPropSet;

         if (String.IsNullOrEmpty(pathAndFileName)) return;
         if (!System.IO.File.Exists(pathAndFileName)) return;

         // If reading fails partway, the rows already added stay in the lists.
         try
         {
            var isReadingLayers = false;
            var isReadingStyles = false;
            var skipReadingLine = false;
            foreach (string line in System.IO.File.ReadLines(pathAndFileName))
            {
               // Blank lines are skipped before the skip flag is checked, so a blank line after a
               // section line does not use up the skip; the next non-empty line is dropped
               // instead.
               if (String.IsNullOrEmpty(line)) continue;
               if (skipReadingLine)
               {
                  skipReadingLine = false;
                  continue;
               }
               // Only the section check uses the trimmed text; data rows split the untrimmed line,
               // so spaces around names are kept.
               var lineTrimmed = line.Trim();
               if (lineTrimmed.StartsWith("%section,Styles"))
               {
                  isReadingStyles = true;
                  isReadingLayers = false;
                  skipReadingLine = true;
               }
               else if (lineTrimmed.StartsWith("%section,Layers"))
               {
                  isReadingLayers = true;
                  isReadingStyles = false;
                  skipReadingLine = true;
               }
               else
               {
                  var lineParts = line.Split(',');
                  var mapping = new SurveyImportMapping();
                  // Missing columns leave the matching properties null, and columns after the
                  // third are ignored.
                  if (lineParts.Count() > 0) mapping.SurveyDatabaseName = lineParts[0];
                  if (lineParts.Count() > 1) mapping.FeatureLineName = lineParts[1];
                  if (lineParts.Count() > 2) mapping.SiteName = lineParts[2];
                  if (isReadingLayers) LayerMappings.Add(mapping);
                  else if (isReadingStyles) StyleMappings.Add(mapping);
               }
            }
         }
         catch (Exception)
         {
            // ignored
         }
      }

      /// <summary>
      /// Matching is exact and case-sensitive; the first matching row wins, and an empty target
      /// name keeps the figure's own layer.
      /// </summary>
      public String GetLayer(String survFigLayer)
      {
         var layer = survFigLayer;
         var layerMappings = LayerMappings.Where(l => l.SurveyDatabaseName == survFigLayer).ToList();
         if (!layerMappings.Any()) return layer;

         if (!String.IsNullOrEmpty(layerMappings[0].FeatureLineName))
         {
            layer = layerMappings[0].FeatureLineName;
         }

         return layer;
      }

      /// <summary>
      /// Example: with the style row "Road,Curb,None", a figure styled "Road" gets the "Curb" style
      /// if it exists and no site. An unmatched figure gets the first drawing style and keeps its
      /// site.
      /// </summary>
      public void GetStyleAndSite(String survFigStyleName, ObjectId survFigSiteObjId, out ObjectId flStyleObjId, out ObjectId siteObjId)
      {
         var civilDoc = CivilApplication.ActiveDocument;
         siteObjId = survFigSiteObjId;
         // The drawing's style list is fetched on the first call and reused for later figures, so
         // styles added afterwards are not seen by this instance.
         if(FeatureLineStyles==null) FeatureLineStyles = civilDoc.GetFeatureLineStyles();

         // This default needs the drawing to hold at least one feature line style.
         flStyleObjId = civilDoc.Styles.FeatureLineStyles[0];
         var lyrMappings = StyleMappings.Where(l => l.SurveyDatabaseName == survFigStyleName).ToList();
         if (!lyrMappings.Any()) return;

         if (!String.IsNullOrEmpty(lyrMappings[0].FeatureLineName))
         {
            var styles = FeatureLineStyles.Where(f => f.StyleName == lyrMappings[0].FeatureLineName).ToList();
            if (styles.Any()) flStyleObjId = styles[0].StyleId;
         }

         if (!String.IsNullOrEmpty(lyrMappings[0].SiteName))
         {
            // The literal "None" clears the site and returns.
            if (lyrMappings[0].SiteName == "None")
            {
               siteObjId = ObjectId.Null;
               return;
            }

            siteObjId = civilDoc.GetSiteObjId(lyrMappings[0].SiteName);
            // When no site has the mapped name, one with that name is created.
            if (siteObjId.IsNull) siteObjId = Site.Create(civilDoc, lyrMappings[0].SiteName);
         }
      }
   }

   /// <summary>
   /// One translation row: the survey database name to match, the target name, and an optional
   /// site.
   /// </summary>
   public class SurveyImportMapping
   {
      public string SurveyDatabaseName { get; set; } //from
      public string FeatureLineName { get; set; }    //to
      public string SiteName { get; set; }          //to (site) 
   }
}
