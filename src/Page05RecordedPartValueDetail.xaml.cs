using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELRAZO.Models;
using PELRAZO.Storage;

namespace PELRAZO
{
    /// <summary>
    /// Shows the values of one recorded row; it is pushed modally and closes itself.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page05RecordedPartValueDetail : PageBase
    {
        public Page05RecordedPartValueDetail(DataManager data, ReportPart rp)
        {
            _data = data;
            InitializeComponent();
            BindingContext = rp;
        }

        async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
