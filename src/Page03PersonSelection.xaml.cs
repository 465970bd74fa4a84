/*
 * Lets the user pick the inspecting staff for the current job from a grid, then opens the
 * part-recording setup page matching the job's label type. All state lives in the shared
 * DataManager passed in: the grid is refilled from the current job's staff list whenever the page
 * appears, and the selection is written back into the current base data before moving on. The
 * hardware back button asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.ComboBox;

using PELRAZO.Models;

namespace PELRAZO
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page03PersonSelection : PageBase
	{
		public Page03PersonSelection (Storage.DataManager data)
		{
			_data = data;

			InitializeComponent ();

			this.PersonsGrid.GridStyle = new DataHeaderGrid();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			this.PersonsGrid.ItemsSource = _data.currentJob.stafflist; 

			// A blank or whitespace-only location is shown as this fallback text instead.
			var loc = "Nicht angegeben";
			if (_data.currentBaseData.CheckLocation.Trim() != "")
				loc = _data.currentBaseData.CheckLocation.Trim();

			this.lblContext1.Text = "Auftrag: " + _data.currentBaseData.JobNumber +
									",  Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") +
									",  Schicht: " + _data.currentBaseData.Shift.DisplayName +
									"  -  Prüfort: " + loc;
		}

		protected override Label GetConnectionStateLabel()
		{
			return this.lblConnectionStatus;
		}

		async void OnBack (object sender, EventArgs e)
		{
			await this.Navigation.PopAsync ();
		}

		protected override bool OnBackButtonPressed()
		{
			// The dialog runs later on the main thread, and returning true at once suppresses the
			// default back navigation whatever the user chooses.
			Device.BeginInvokeOnMainThread(async () => {
				var result = await DisplayAlert("Erfassung dieses Auftrags beenden",
					   "Diese Aktion beendet die aktuelle Erfassung für diesen Auftrag.\n\nSie können anschließend einen anderen Auftrag zur Datenerfassung auswählen.",
					   "Zurück zur Auftrags-Auswahl", "Abbrechen");

				if (result == true)
				{
					// On confirmation the top entry of the navigation stack is removed and then
					// one more page is popped.
					List<Page> pages = this.Navigation.NavigationStack.ToList();
					Page previous = pages.ElementAt(pages.Count - 1);
					this.Navigation.RemovePage(previous);

					await this.Navigation.PopAsync();
				}

			});

			return true;
		}

		async void OnNext (object sender, EventArgs e)
		{
			// Übernimm die in der Gridansicht ausgewählten Zeilen der Prüfer-Liste
			_data.currentBaseData.StaffList = new ObservableCollection<Staff>();

			// Any earlier staff selection is discarded, and with no rows selected the list stays
			// empty.
			foreach (Staff s in this.PersonsGrid.SelectedItems)
			{
				_data.currentBaseData.StaffList.Add(s);
			}

			// Lade Teile-Erfassungs-Seite
			if (_data.currentBaseData.Labeltype != null)
			{
				// Unknown view codes fall back to the generic setup page, and with no label type
				// nothing is pushed.
				switch (_data.currentBaseData.Labeltype.LabeltypeViewCode)
				{
					case "VDA4902":
						await this.Navigation.PushAsync(new Page04PartRecordingSetup_VDA4902(_data));
						break;
					case "PEM":
						await this.Navigation.PushAsync(new Page04PartRecordingSetup_PEM(_data));
						break;
					default:
						await this.Navigation.PushAsync(new Page04PartRecordingSetup(_data));
						break;
				}
			}
		}


	}
	
}
