/*
 * Shows a report part's error details in a list and lets the user add or remove entries while
 * keeping running sums against the part's totals. The constructor binds the list to the collection
 * returned by the part's ErrorDetails. OnAppearing fills the header labels from the current base
 * data and the part's counts. OnAdd pushes a single-detail page that works on the same part and
 * refreshes the sums when that page disappears. PageResult starts as CANCEL and only OnAccept sets
 * OK, so leaving the page any other way reads as cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PELRAZO.Models;
using PELRAZO.Storage;
using static PELRAZO.Utils.Enums;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELRAZO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page05xPartRecordingErrorsDetails : PageBase
    {
        ReportPart _reportpart;
        public ObservableCollection<ErrorDetail> ErrorDetailsList;
        /// <summary>
        /// Callers read this after the page is popped. It stays CANCEL unless Accept was tapped.
        /// </summary>
        public PageResultsOKCANCEL PageResult = PageResultsOKCANCEL.CANCEL;

        public Page05xPartRecordingErrorsDetails(DataManager data, ref ReportPart rp)
        {
            InitializeComponent();
            _data = data;
            _reportpart = rp;
            ErrorDetailsList = rp.ErrorDetails;
            listviewErrorDetails.ItemsSource = ErrorDetailsList;
            // Sums are computed once here so the totals are correct before the page first appears.
            UpdateSum();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            string checkLocation = "Nicht angegeben";
            // A location that is empty or only whitespace keeps the placeholder text instead of
            // showing a blank.
            if (_data.currentBaseData.CheckLocation.Trim() != "")
                checkLocation = _data.currentBaseData.CheckLocation.Trim();
            lblContext1.Text =
                "Auftrag: " + _data.currentBaseData.JobNumber + ", " + 
                "Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") + ", " +
                "Schicht: " + _data.currentBaseData.Shift.DisplayName + ", " +
                "Prüfort: " + checkLocation;

            string s = "";
            // Staff names are joined with "; " and no separator before the first one. For staff A
            // and B the text is "A; B".
            foreach (Staff st in _data.currentBaseData.StaffList)
            {
                if (s.Length > 0)
                    s += "; ";
                s += st.staffname;
            }
            lblContext2.Text = "Prüfer: " + (s.Length > 0 ? s : "kein Prüfer angegeben");

            lblContainer.Text = "Container: Kein";
            if (!String.IsNullOrEmpty(_data.currentBaseData.ContainerNumber))
                lblContainer.Text = "Container: " + _data.currentBaseData.ContainerNumber;
            
            lblPartNumber.Text = "Prüfteil: Keine Nummer";
            if (!String.IsNullOrEmpty(_data.currentBaseData.PartNumberForCheck))
                lblPartNumber.Text = "Prüfteil: " + _data.currentBaseData.PartNumberForCheck;

            // The label is hidden in this branch even though its text and color are set. With more
            // than one checked action, no status is shown.
            if (_reportpart.CountChecked > 1)
            {
                lblStatus.Text = "Ausgewählte Aktion: Mehrere";
                lblStatus.TextColor = Color.OrangeRed;
                lblStatus.IsVisible = false;
            }
            else if ((_reportpart.CountReworked != 0))
            {
                // One or both outcomes are listed. If both reworked counts are positive, the text
                // becomes "OK/NOK".
                string reworkText = "";
                if (_reportpart.CountReworkedOK > 0)
                {
                    reworkText = "OK";
                }
                if (_reportpart.CountReworkedNOK > 0)
                {
                    if (!reworkText.Equals(""))
                    {
                        reworkText += "/";
                    }
                    reworkText += "NOK";
                }
                lblStatus.Text = "Ausgewählte Aktion: " + reworkText + " (nachgearbeitet)";
                lblStatus.TextColor = Color.Goldenrod;
                lblStatus.IsVisible = true;
            }
            else
            {
                lblStatus.Text = "Ausgewählte Aktion: NOK (gesperrt)";
                lblStatus.TextColor = Color.OrangeRed;
                lblStatus.IsVisible = true;
            }
        }

        protected override Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }

        async void OnAccept(System.Object sender, System.EventArgs e)
        {
            PageResult = PageResultsOKCANCEL.OK;
            await Navigation.PopAsync();
        }

        void OnDelete(System.Object sender, System.EventArgs e)
        {
            // Each row's delete button carries its ErrorDetail as CommandParameter.
            ErrorDetail ed = (ErrorDetail)((SfButton)sender).CommandParameter;
            foreach (ErrorDetail ed2 in ErrorDetailsList)
            {
                if (ed2 == ed)
                {
                    ErrorDetailsList.Remove(ed2);
                    // Leaving the loop at once is required. Continuing a foreach over an
                    // ObservableCollection after removing from it throws
                    // InvalidOperationException.
                    break;
                }
            }
            UpdateSum();
        }

        async void OnCancel(System.Object sender, System.EventArgs e)
        {
            PageResult = PageResultsOKCANCEL.CANCEL;
            await Navigation.PopAsync();
        }

        async void OnAdd(System.Object sender, System.EventArgs e)
        {
            // The child page gets the same part by reference, so details it adds go into the
            // part's own collection.
            Page06PartRecordingErrorDetailSingle page = new Page06PartRecordingErrorDetailSingle(_data, ref _reportpart);
            // Disappearing fires however the child page is left, so the sums are refreshed after
            // both OK and cancel.
            page.Disappearing += (sender2, e2) =>
            {
                switch (page.PageResult)
                {
                    case PageResultsOKCANCEL.OK:
                        // On OK the list field is re-read from the part before the change is
                        // announced. ItemsSource is not reassigned here.
                        ErrorDetailsList = _reportpart.ErrorDetails;
                        OnPropertyChanged("ErrorDetailsList");
                        UpdateSum();
                        break;
                    default:
                        UpdateSum();
                        break;
                }
            };
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Adds up every detail's counts and compares each sum with the part's total. Each label
        /// shows "sum von total", and its background color marks whether the sum is under, over or
        /// equal to the total.
        /// </summary>
        private void UpdateSum()
        {
            int ReworkedNOK = 0;
            int ReworkedOK = 0;
            int Failed = 0;
            // Directly failed parts exclude those counted as reworked NOK. For example, with
            // CountFailed 10 and CountReworkedNOK 3, the details should account for 7 directly
            // failed parts.
            int expectedFailed = _reportpart.CountFailed - _reportpart.CountReworkedNOK;
            // Error-Details summieren
            foreach (ErrorDetail ed in _reportpart.ErrorDetails)
            {
                // A detail's reworked NOK count is its reworked count minus its reworked OK count.
                // With countreworked 5 and countreworkedok 2, it adds 3.
                ReworkedNOK += (ed.countreworked - ed.countreworkedok);
                ReworkedOK += ed.countreworkedok;
                Failed += ed.countdirectfailed;
            }
            LabelSumReworkNOK.Text = ReworkedNOK.ToString() + " von " + _reportpart.CountReworkedNOK.ToString();
            LabelSumReworkOK.Text = ReworkedOK.ToString() + " von " + _reportpart.CountReworkedOK.ToString();
            LabelSumFailed.Text = Failed.ToString() + " von " + expectedFailed.ToString();
            // The same three-way check is repeated for each of the three sums: under the total,
            // over it, or an exact match.
            if (ReworkedNOK < _reportpart.CountReworkedNOK)
            {
                this.LabelSumReworkNOK.BackgroundColor = Color.FromHex("#FFFF99");
            }
            else if (ReworkedNOK > _reportpart.CountReworkedNOK)
            {
                this.LabelSumReworkNOK.BackgroundColor = Color.FromHex("#FF9999");
            }
            else
            {
                this.LabelSumReworkNOK.BackgroundColor = Color.FromHex("#99FF99");
            }
            if (ReworkedOK < _reportpart.CountReworkedOK)
            {
                this.LabelSumReworkOK.BackgroundColor = Color.FromHex("#FFFF99");
            }
            else if (ReworkedOK > _reportpart.CountReworkedOK)
            {
                this.LabelSumReworkOK.BackgroundColor = Color.FromHex("#FF9999");
            }
            else
            {
                this.LabelSumReworkOK.BackgroundColor = Color.FromHex("#99FF99");
            }
            if (Failed < expectedFailed)
            {
                this.LabelSumFailed.BackgroundColor = Color.FromHex("#FFFF99");
            }
            else if (Failed > expectedFailed)
            {
                this.LabelSumFailed.BackgroundColor = Color.FromHex("#FF9999");
            }
            else
            {
                this.LabelSumFailed.BackgroundColor = Color.FromHex("#99FF99");
            }

        }
    }
}
