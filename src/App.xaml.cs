using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELRAZO
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The licence must be registered before any Syncfusion control is created.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // Shadow setup runs before the first page is built so its shadows can render.
            Sharpnado.Shades.Initializer.Initialize();

            // Login is the root of a NavigationPage, so later pages can be pushed onto it.
            MainPage = new NavigationPage(new Page01Login());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
