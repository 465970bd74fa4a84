using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using PCLStorage;
using PELRAZO.Storage;

namespace PELRAZO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page70Info : PageBase
    {
        public Page70Info()
        {
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            // Without a product attribute, the product label keeps its text from the XAML.
            if (attributes.Length > 0)
            {
                lblProductName.Text = ((AssemblyProductAttribute)attributes[0]).Product;
            }
            lblVersionInfo.Text = $"Version {DataManager.CurrentAppVersion} - Diese App ist Teil der DispoCalc ERP-Plattform.";
            lblCopyright.Text = "Copyright ©2020-2025 Beispielwerk Software GmbH. Alle Rechte vorbehalten.";
        }

        protected override Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }
    }
}
