using System;
using System.Runtime.CompilerServices;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELRAZO.Models;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.SfNumericTextBox.XForms;

namespace PELRAZO {
    public partial class Page05PartRecording : PageBase
    {    
        private async void GridParts_GridLongPressed(object sender, GridLongPressedEventArgs args)
        {
            // An exception from the dialog or the removal is shown as an alert, so a failed delete
            // leaves the grid unchanged with a notice.
            try
            {
                // Row index 0 is the grid header, so only data rows are considered. The row's
                // record is then handed over as a ReportPart.
                if (args.RowIndex > 0)
                {

                    // Removal happens only after the user answers "Ja" in the confirmation dialog.
                    if (await DisplayAlert("Bitte bestätigen!", "Wollen Sie den Part löschen?", "Ja", "Nein"))
                    {
                        DeleteReportPart(args.RowIndex, (ReportPart)args.Record);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fehler", ex.Message, "OK");
            }
        }
    }
}
