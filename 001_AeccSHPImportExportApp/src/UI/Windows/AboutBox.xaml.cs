using System.Reflection;
using System.Windows;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// The plug-in's product name, version and company, read from its assembly.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
            Assembly assembly = typeof(AboutBox).Assembly;
            textBlockProduct.Text = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            textBlockVersion.Text = "Version " + assembly.GetName().Version;
            textBlockCompany.Text = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
        }
    }
}
