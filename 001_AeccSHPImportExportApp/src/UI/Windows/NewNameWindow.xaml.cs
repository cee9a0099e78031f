/*
 * Takes a trimmed name in a modal window and sets DialogResult only when the name passes
 * HasBadCivil3DNameCharacters and is not in the given list.
 */
using System.Collections.Generic;
using System.Windows;
using AeccSHPImportExportApp.Extensions;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Asks for a name that is not one of the existing names.
    /// </summary>
    public partial class NewNameWindow : Window
    {
        private readonly List<string> _existingNames;

        public NewNameWindow(List<string> existingNames, string startName, string labelText)
        {
            InitializeComponent();
            // A null list counts as empty, so then only the character check applies.
            _existingNames = existingNames ?? new List<string>();
            Title = labelText;
            labelName.Content = labelText;
            textBoxName.Text = startName;
        }

        public string NewName => textBoxName.Text.Trim();

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // List.Contains is exact and case sensitive: with "Road" existing, "Road " trims to
            // "Road" and is refused, but "road" passes.
            if (NewName.HasBadCivil3DNameCharacters() || _existingNames.Contains(NewName))
            {
                MessageBox.Show(this, labelName.Content + " " + NewName, Title);
                // Returning without setting DialogResult keeps the window open for another try.
                return;
            }
            DialogResult = true;
        }
    }
}
