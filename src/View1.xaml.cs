/*
 * Code-behind for a content view that only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PELRAZO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class  View1 : ContentView
    {
        public View1()
        {
            InitializeComponent();
        }
    }
}
