using System.Collections.Generic;
using System.Windows.Input;
using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// A name or description template being edited: its text and the fields that can be put in it
    /// ("Next Counter", "Style Name" and the shapefile's attributes).
    /// </summary>
    public class NameTemplateModel : BaseViewModel
    {
        private string _format;
        private RelayCommand _addField;

        public NameTemplateModel(List<string> propertyFields, string format) : base(null)
        {
            PropertyFields = propertyFields;
            Format = format;
        }

        public List<string> PropertyFields { get; set; }
        public string SelectedField { get; set; }

        public string Format
        {
            get { return _format; }
            set { SetProperty(ref _format, value); }
        }

        /// <summary>
        /// Appends the selected field: the counter and style name as their tokens, an attribute as
        /// {NAME}, the form the name builder replaces.
        /// </summary>
        public ICommand AddField => _addField ??= new RelayCommand(param => OnAddField());

        private void OnAddField()
        {
            if (string.IsNullOrEmpty(SelectedField))
            {
                return;
            }
            switch (SelectedField)
            {
                case "Next Counter":
                    Format += Resources.Next_Counter;
                    break;
                case "Style Name":
                    Format += Resources.Style_Name_;
                    break;
                default:
                    Format += "{" + SelectedField + "}";
                    break;
            }
        }
    }
}
