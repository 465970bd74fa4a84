/*
 * Lets the user assign failure features from the current job's catalogue to one report part, and
 * record how that part was handled, either as a single checked piece or as a tally over several.
 * The constructor fills the feature picker from the job's parts whose guid matches the report
 * part. OnAppearing writes the job, staff and status header. Each confirm handler copies the
 * picked features into new ErrorDetail entries on the report part, sets PageResult to OK and pops
 * the page; with nothing picked it only shows an alert. The counter buttons and value changes feed
 * UpdateSum, which compares running totals with the part's target counts.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfDataGrid.XForms;
using static PELRAZO.Utils.Enums;

namespace PELRAZO
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class Page06PartRecordingErrorDetailSingle : PageBase
    {
		/// <summary>
		/// The part being edited; the confirm handlers write its ErrorDetails and counts in place.
		/// </summary>
		private Models.ReportPart _reportpart;
        /// <summary>
        /// Stays CANCEL unless a confirm handler accepts a selection; CancelClicked also sets
        /// CANCEL explicitly.
        /// </summary>
        public PageResultsOKCANCEL PageResult = PageResultsOKCANCEL.CANCEL;

        /// <summary>
        /// data must already hold currentJob and currentBaseData, since the constructor and
        /// OnAppearing read both directly.
        /// </summary>
        public Page06PartRecordingErrorDetailSingle(Storage.DataManager data, ref Models.ReportPart rp)
        {
            InitializeComponent();
            _data = data;
            _reportpart = rp;
            txtFailCount.Value = 0;
            txtReworkNOKCount.Value = 0;
            txtReworkOKCount.Value = 0;
            // The count and sum grids show only when more than one piece was checked; with
            // CountChecked of 0 or 1 they stay hidden and OnAppearing's status label describes the
            // single piece.
            GridCount.IsVisible = (rp.CountChecked > 1);
            GridSum.IsVisible = (rp.CountChecked > 1);
			Models.Collections.ErrorDetailCollection errorDetailCollection = new Models.Collections.ErrorDetailCollection();
			// Every part in the job whose guid matches contributes all its features, so if several
			// parts share the guid their lists are concatenated into the picker.
			foreach (Models.Part p in _data.currentJob.PartList)
			{
                if(p.partguid == _reportpart.Part.partguid)
                {
					foreach (Models.ErrorDetail e in p.ListErrorDetails)
					{
                        errorDetailCollection.ErrorDetailList.Add(e);
					}
                }
			}
			// The picker shows errordescription and hides already chosen items from its drop-down;
			// it holds the ErrorDetail objects themselves, which the handlers later copy field by
			// field.
			ErrorDetails.DisplayMemberPath = "errordescription";
			ErrorDetails.IsSelectedItemsVisibleInDropDown = false;
			ErrorDetails.DataSource = errorDetailCollection.ErrorDetailList;  
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// A blank or whitespace-only check location falls back to the placeholder text.
			string prueforttext = "Nicht angegeben";
			if (_data.currentBaseData.CheckLocation.Trim() != "") prueforttext = _data.currentBaseData.CheckLocation.Trim();
			lblContext1.Text = "Auftrag: " + _data.currentBaseData.JobNumber + ", Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") + ", Schicht: " + _data.currentBaseData.Shift.DisplayName + ", Prüfort: " + prueforttext;
			string prueferliste = "";
			foreach (Models.Staff s in _data.currentBaseData.StaffList)
			{
				// Staff names are joined with "; ", so two staff A and B give "A; B"; an empty
				// list gives the fallback text below.
				if (prueferliste.Length > 0) prueferliste += "; ";
				prueferliste += s.staffname;
			}
			lblContext2.Text = "Prüfer: " + (prueferliste.Length > 0 ? prueferliste : "kein Prüfer angegeben");
            lblContainer.Text = "Container: Kein";
			if (!String.IsNullOrEmpty(_data.currentBaseData.ContainerNumber)) lblContainer.Text = "Container: " + _data.currentBaseData.ContainerNumber;
            lblPartNumber.Text = "Prüfteil: Keine Nummer";
            if (!String.IsNullOrEmpty(_data.currentBaseData.PartNumberForCheck)) lblPartNumber.Text = "Prüfteil: " + _data.currentBaseData.PartNumberForCheck;
            // For a single piece, any rework shows OK, NOK or OK/NOK from the rework counts, and
            // no rework shows it as blocked NOK. For several pieces the text is set but the label
            // stays hidden.
            if (_reportpart.CountChecked <= 1)
            {
                if (_reportpart.CountReworked != 0)
                {
                    string txt = "";
                    if (_reportpart.CountReworkedOK > 0)
                    {
                        txt = "OK";
                    }
                    if (_reportpart.CountReworkedNOK > 0)
                    {
                        // The slash is added only when OK was already written, so both rework
                        // counts above zero give "OK/NOK".
                        if (!txt.Equals("")) txt += "/";
                        txt += "NOK";
                    }
					lblStatus.Text = "Ausgewählte Aktion: " + txt + " (nachgearbeitet)";
					lblStatus.TextColor = Color.Goldenrod;
					lblStatus.IsVisible = true;
                }
                else
                {
					lblStatus.Text = "Ausgewählte Aktion: NOK (gesperrt)";
					lblStatus.TextColor = Color.OrangeRed;
					lblStatus.IsVisible = true;
                }
            } else
            {
				lblStatus.Text = "Ausgewählte Aktion: Mehrere";
				lblStatus.TextColor = Color.OrangeRed;
                lblStatus.IsVisible = false;
            }
		}

        /// <summary>
        /// Supplies the label that PageBase uses for the connection state.
        /// </summary>
        protected override Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }

        async void ConfirmNOKFailedClicked(object sender, EventArgs e)
        {
            // The result and the part's details change only once features are chosen. If the
            // alert path runs, the page stays open and the part is left as it was.
			// In token multi-select mode SelectedItem holds the selected items as a collection.
			// Casting a null SelectedItem yields null, so the null check below catches "nothing
			// picked".
			var ErrorDetailList = (ObservableCollection<object>)ErrorDetails.SelectedItem;
			if (ErrorDetailList != null)
			{
				PageResult = PageResultsOKCANCEL.OK;
				// Existing details are replaced, not merged, so confirming again on a later visit
				// leaves only the new selection, each feature with one direct failure.
				_reportpart.ErrorDetails.Clear();
				foreach (Models.ErrorDetail e1 in ErrorDetailList)
				{
					Models.ErrorDetail newED = new Models.ErrorDetail();
                    newED.cataloguenumber = e1.cataloguenumber;
					newED.errordescription = e1.errordescription;
                    newED.countreworkedok = 0;
					newED.countdirectfailed = 1;
					_reportpart.ErrorDetails.Add(newED);
				}
				await Navigation.PopAsync();
			}
			else
			{
				await DisplayAlert("Fehlermerkmal nicht ausgewählt", "Sie haben kein(e) Fehlermerkmal(e) für dieses Prüfteil ausgewählt.", "OK");
			}
        }

		/// <summary>
		/// Records the single piece as reworked to OK. Failures are zeroed and the OK rework count
		/// is set to 1. Each picked feature gets one OK rework, replacing earlier details.
		/// </summary>
		async void ConfirmReworkedOKClicked(object sender, EventArgs e)
        {
			var ErrorDetailList = (ObservableCollection<object>)ErrorDetails.SelectedItem;
			if (ErrorDetailList != null)
			{
				PageResult = PageResultsOKCANCEL.OK;
				_reportpart.CountFailed = 0;
				_reportpart.CountReworkedOK = 1; //immer nur 1
				_reportpart.ErrorDetails.Clear();
				foreach (Models.ErrorDetail e1 in ErrorDetailList)
				{
					Models.ErrorDetail newED = new Models.ErrorDetail();
					newED.cataloguenumber = e1.cataloguenumber;
					newED.errordescription = e1.errordescription;
					newED.countreworkedok = 1;
					newED.countdirectfailed = 0;
					_reportpart.ErrorDetails.Add(newED);
				}
                await Navigation.PopAsync();
			}
			else
			{
				await DisplayAlert("Fehlermerkmal nicht ausgewählt", "Sie haben kein(e) Fehlermerkmal(e) für dieses Prüfteil ausgewählt.", "OK");
			}
        }

		/// <summary>
		/// Records the piece as reworked but still NOK; the part's own counters stay untouched and
		/// only the details are replaced, each with one NOK rework.
		/// </summary>
		async void ConfirmReworkedFailedClicked(object sender, EventArgs e)
		{
			var ErrorDetailList = (ObservableCollection<object>)ErrorDetails.SelectedItem;
			if (ErrorDetailList != null)
			{
				PageResult = PageResultsOKCANCEL.OK;
				_reportpart.ErrorDetails.Clear();
				foreach (Models.ErrorDetail e1 in ErrorDetailList)
				{
					Models.ErrorDetail newED = new Models.ErrorDetail();
					newED.cataloguenumber = e1.cataloguenumber;
					newED.errordescription = e1.errordescription;
					newED.countreworkedok = 0;
					newED.countreworkednok = 1;
					newED.countdirectfailed = 0;
					_reportpart.ErrorDetails.Add(newED);
				}
				await Navigation.PopAsync();
			}
			else
			{
				await DisplayAlert("Fehlermerkmal nicht ausgewählt", "Sie haben kein(e) Fehlermerkmal(e) für dieses Prüfteil ausgewählt.", "OK");
			}
		}

		/// <summary>
		/// For a single piece this acts like the NOK button; for several pieces it adds entries
		/// built from the three counters.
		/// </summary>
		async void OKClicked(object sender, EventArgs e)
        {
			var ErrorDetailList = (ObservableCollection<object>)ErrorDetails.SelectedItem;

            if (ErrorDetailList != null)
            {
                PageResult = PageResultsOKCANCEL.OK;
                // Only exactly one checked piece takes the replace path; a CountChecked of 0 goes
                // to the counter path below.
                if(_reportpart.CountChecked == 1)
                {
					//setze manuell 1x FAIL und 0x Rework OK
					_reportpart.ErrorDetails.Clear();
					foreach (Models.ErrorDetail e1 in ErrorDetailList)
					{
						Models.ErrorDetail newED = new Models.ErrorDetail();
						newED.cataloguenumber = e1.cataloguenumber;
						newED.errordescription = e1.errordescription;
						newED.countreworkedok = 0;
						newED.countdirectfailed = 1;
						_reportpart.ErrorDetails.Add(newED);
					}
                }
                else
                {
					// This path appends without clearing, so entries from earlier visits remain
					// and UpdateSum counts them too. Each picked feature receives the same three
					// counter values: two features with a fail counter of 3 add 3 failures to
					// each.
					foreach (Models.ErrorDetail e1 in ErrorDetailList)
					{
						Models.ErrorDetail newED = new Models.ErrorDetail();
						newED.cataloguenumber = e1.cataloguenumber;
						newED.errordescription = e1.errordescription;
						newED.countreworkedok = System.Convert.ToInt32(txtReworkOKCount.Value);
						newED.countreworkednok = System.Convert.ToInt32(txtReworkNOKCount.Value);
						newED.countdirectfailed = System.Convert.ToInt32(txtFailCount.Value);
						_reportpart.ErrorDetails.Add(newED);
					}
				}
                await Navigation.PopAsync();
            }
            else
            {
				await DisplayAlert("Fehlermerkmal nicht ausgewählt", "Sie haben kein(e) Fehlermerkmal(e) für dieses Prüfteil ausgewählt.", "OK");
            }
        }

        /// <summary>
        /// The counter value is read through its string form and stepped by one, and the sums
        /// refresh at once.
        /// </summary>
        void ClickReworkOK(Object sender, EventArgs args)
        {
            txtReworkOKCount.Value = Convert.ToInt32(txtReworkOKCount.Value.ToString()) + 1;
			UpdateSum();
        }

		void ClickReworkNOK(Object sender, EventArgs args)
		{
			txtReworkNOKCount.Value = Convert.ToInt32(txtReworkNOKCount.Value.ToString()) + 1;
			UpdateSum();
		}

		void ClickFail(Object sender, EventArgs args)
		{
			txtFailCount.Value = Convert.ToInt32(txtFailCount.Value.ToString()) + 1;
			UpdateSum();
		}

        /// <summary>
        /// Leaves the part untouched and marks the page result as cancelled before returning.
        /// </summary>
        async void CancelClicked(object sender, EventArgs e)
        {
            PageResult = PageResultsOKCANCEL.CANCEL;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Handles edits typed into the counters, so the sums follow manual changes as well as
        /// button presses.
        /// </summary>
        private void StatValueChanged(object sender, EventArgs e)
        {
			UpdateSum();
        }

		/// <summary>
		/// Adds the details already on the part to the current counter values, then compares each
		/// total with the part's target: yellow below, red above, green when equal.
		/// </summary>
		private void UpdateSum()
		{
            int reworkedNOK = 0;
            int reworkedOK = 0;
            int failed = 0;
            // Pieces that ended as NOK after rework have their own line, so they are taken out of
            // the failure target; CountFailed 5 and CountReworkedNOK 2 give a target of 3.
            int expectedFailed = _reportpart.CountFailed - _reportpart.CountReworkedNOK;
            foreach(Models.ErrorDetail ed in _reportpart.ErrorDetails)
            {
                // A stored entry's NOK rework total is derived as countreworked minus
                // countreworkedok rather than read from countreworkednok; countreworked 4 and
                // countreworkedok 1 add 3.
                reworkedNOK = reworkedNOK + (ed.countreworked - ed.countreworkedok);
				reworkedOK = reworkedOK + ed.countreworkedok;
                failed = failed + ed.countdirectfailed;
            }
			// The counter values are added once on top of the stored totals.
			reworkedNOK = reworkedNOK + Convert.ToInt32(txtReworkNOKCount.Value);
			reworkedOK = reworkedOK + Convert.ToInt32(txtReworkOKCount.Value);
			failed = failed + Convert.ToInt32(txtFailCount.Value);

            LabelSumReworkNOK.Text = reworkedNOK.ToString() + " von " + _reportpart.CountReworkedNOK.ToString();
			LabelSumReworkOK.Text = reworkedOK.ToString() + " von " + _reportpart.CountReworkedOK.ToString();
			LabelSumFailed.Text = failed.ToString() + " von " + expectedFailed.ToString();

            // With a target of 2 NOK reworks, a stored 1 plus a counter of 1 gives 2 and a green
            // label; one more press turns it red.
            if(reworkedNOK < _reportpart.CountReworkedNOK)
            {
                LabelSumReworkNOK.BackgroundColor = Color.FromHex("#FFFF99");
            } else if (reworkedNOK > _reportpart.CountReworkedNOK)
            {
				LabelSumReworkNOK.BackgroundColor = Color.FromHex("#FF9999");
			}
            else 
            {
				LabelSumReworkNOK.BackgroundColor = Color.FromHex("#99FF99");
			}

			if (reworkedOK < _reportpart.CountReworkedOK)
			{
				LabelSumReworkOK.BackgroundColor = Color.FromHex("#FFFF99");
			}
			else if (reworkedOK > _reportpart.CountReworkedOK)
			{
				LabelSumReworkOK.BackgroundColor = Color.FromHex("#FF9999");
			}
			else
			{
				LabelSumReworkOK.BackgroundColor = Color.FromHex("#99FF99");
			}

			if (failed < expectedFailed)
			{
				LabelSumFailed.BackgroundColor = Color.FromHex("#FFFF99");
			}
			else if (failed > expectedFailed)
			{
				LabelSumFailed.BackgroundColor = Color.FromHex("#FF9999");
			}
			else
			{
				LabelSumFailed.BackgroundColor = Color.FromHex("#99FF99");
			}
		}

	}
}
