/*
 * Lets the user pick a job from the master-data job list, together with a date, shift, label type
 * and check location, then stores that choice in the shared DataManager and opens person
 * selection. OnAppearing fills both comboboxes, rebuilds the grid columns and binds the grid to
 * _data.MasterData.JobList each time the page appears. Each row's Details button carries that
 * row's jobid, which DetailsClicked looks up in the same list to open the details page. Pressing
 * back asks for confirmation, then stops the data manager and pops the page.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PELRAZO.Models;
using PELRAZO.Storage;

using Syncfusion.XForms.Buttons;

namespace PELRAZO
{
    // https://docs.microsoft.com/en-us/xamarin/xamarin-forms/xaml/xamlc
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page02JobSelection : PageBase
    {
        
        public Page02JobSelection(DataManager data)
        {
            // The DataManager is kept for all handlers: they read the job list from it, and
            // ConfirmJobSelection writes the chosen job and base data into it.
            _data = data;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // add shifts to shift combobox
            var cmbshiftItems = new ObservableCollection<Shift>
            {
                new Shift(Shift.Shifts.EARLY),
                new Shift(Shift.Shifts.LATE),
                new Shift(Shift.Shifts.NIGHT),
            };

            // Selecting index 0 preselects EARLY, so ConfirmJobSelection gets a shift even if the
            // user never touches this box.
            cmbShift.IsEditableMode = false;
            cmbShift.DataSource = cmbshiftItems;
            cmbShift.DisplayMemberPath = "DisplayName";
            cmbShift.SelectedIndex = 0;


            // add labeltypes to labeltype combobox
            var cmbLabeltypesItems = new ObservableCollection<Labeltype>
            {
                new Labeltype("VDA4902", "VDA4902", "VDA 4902 (sortenrein)", "Handling Unit"),
                new Labeltype("VDA4902_mixed", "VDA4902", "VDA 4902 (gemischte Teile, z.B. sequenziert)", "Handling Unit"),
                new Labeltype("KLT", "KLT", "KLT (Kleinladungsträger)", "Handling Unit"),
                new Labeltype("PEM", "PEM", "Produktionsbegleitende Erfassung an Maschinen", "Handling Unit"),
                new Labeltype("DEFAULT", "DEFAULT", "Anderer Labeltyp", "Container"),
            };
            
            cmbLabeltype.IsEditableMode = false;
            cmbLabeltype.DataSource = cmbLabeltypesItems;
            cmbLabeltype.DisplayMemberPath = "LabeltypeName";
            // Index 0 preselects the first entry (VDA4902, sortenrein) as the default label type.
            cmbLabeltype.SelectedIndex = 0;


            // initialize grid
            JobGrid.GridStyle = new DataHeaderGrid();	
            // Columns are defined by hand. Clearing them matters because OnAppearing runs again
            // whenever the page reappears, for example on returning from the details page. Without
            // Clear, every column would be added a second time.
            JobGrid.AutoGenerateColumns = false;
            JobGrid.Columns.Clear();

            // add columns to grid
            JobGrid.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTextColumn
            {
                HeaderFontAttribute = FontAttributes.Bold,
                Padding = new Thickness(0, 0, 25, 0),
                HeaderText = " Auftragsnummer",
                HeaderTextAlignment = TextAlignment.Start,
                MappingName = "SpacedJobNumber",
                ColumnSizer = Syncfusion.SfDataGrid.XForms.ColumnSizer.Star,
                TextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            });

            JobGrid.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTextColumn
            {
                HeaderFontAttribute = FontAttributes.Bold,
                Padding = new Thickness(0, 0, 25, 0),
                HeaderText = " Startdatum",
                HeaderTextAlignment = TextAlignment.Start,
                MappingName = "SpacedStartDate",
                ColumnSizer = Syncfusion.SfDataGrid.XForms.ColumnSizer.Star,
                TextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            });

            JobGrid.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTextColumn
            {
                HeaderFontAttribute = FontAttributes.Bold,
                HeaderText = " Kunde",
                HeaderTextAlignment = TextAlignment.Start,
                MappingName = "SpacedClientName",
                ColumnSizer = Syncfusion.SfDataGrid.XForms.ColumnSizer.Auto,
                TextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            });
            JobGrid.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTextColumn
            {
                HeaderFontAttribute = FontAttributes.Bold,
                HeaderText = " Einsatzort",
                HeaderTextAlignment = TextAlignment.Start,
                MappingName = "SpacedLocationName",
                ColumnSizer = Syncfusion.SfDataGrid.XForms.ColumnSizer.Auto,
                TextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            });

            // Each cell in this column is built by the template below, so every row gets its own
            // Details button.
            JobGrid.Columns.Add(new Syncfusion.SfDataGrid.XForms.GridTemplateColumn
            {
                HeaderFontAttribute = FontAttributes.Bold,
                HeaderText = "Aktionen",
                MappingName="jobid",
                Width=100,
                CellTemplate = new DataTemplate(() =>
                {
                    SfButton sfButton = new SfButton
                    {
                        CornerRadius = 5,
                        Margin = new Thickness(3),
                        Text = "Details",
                    };
                    sfButton.Clicked += DetailsClicked;
                    // The button's CommandParameter is bound to the row's jobid. DetailsClicked
                    // casts it back to int to find the job, so jobid must be an int.
                    sfButton.SetBinding(SfButton.CommandParameterProperty, new Binding("jobid"));
                    return sfButton;
                }),
            });


            // The grid shows the list instance held by the DataManager, so its rows are whatever
            // JobList contains when the page appears.
            JobGrid.ItemsSource = _data.MasterData.JobList;


            // set the current datetime
            txtJobDate.Date = DateTime.Now;
        }


        async void DetailsClicked(object sender, EventArgs e)
        {
            SfButton button = sender as SfButton;
            int commandParam = (int)button.CommandParameter;

            // This is a linear search, and the first job with a matching id wins. The return after
            // navigating means the not-found alert only shows when no job matched.
            foreach (Job j in _data.MasterData.JobList)
            {
                if (j.jobid == commandParam)
                {
                    await this.Navigation.PushAsync(new Page80JobDetails(_data, j));
                    return;
                }

            }

            await DisplayAlert("Auftrags-Details", "Dieser AUftrag wurde nicht gefunden.", "Schade :(");
        }


        protected override Label GetConnectionStateLabel()
        {
            return this.lblConnectionStatus;
        }


        async void ConfirmJobSelection(object sender, EventArgs args)
        {
            // SelectedItem is null when no row is selected, which leads to the alert branch below.
            Job selectedJobItem = (Job)JobGrid.SelectedItem;

            // check for a selected job
            if(selectedJobItem != null)
            {
                // assemble the basedata
                BaseData baseData = new BaseData();
                baseData.JobId = selectedJobItem.jobid;
                baseData.JobNumber = selectedJobItem.jobnumber;
                baseData.Date = txtJobDate.Date;
                baseData.Shift = (Shift)cmbShift.SelectedItem;
                baseData.Labeltype = (Labeltype)cmbLabeltype.SelectedItem;
                // A null or empty entry is stored as an empty string, so CheckLocation is never
                // null.
                baseData.CheckLocation = String.IsNullOrEmpty(txtCheckLocation.Text) ? "" : txtCheckLocation.Text;
                // Both values are set before the next page is created, because
                // Page03PersonSelection receives the same DataManager and reads from it.
                _data.currentJob = selectedJobItem;
                _data.currentBaseData = baseData;

                await this.Navigation.PushAsync(new Page03PersonSelection(_data));
            }
            else
            {
                await DisplayAlert("Kein Auftrag ausgewählt", "Sie haben keinen Auftrag ausgewählt." + Environment.NewLine + "Bitte wählen Sie zunächst einen Auftrag aus, für den Sie Datenerfassung durchführen möchten.", "OK");
            }
        }


        protected override bool OnBackButtonPressed()
        {

            // OnBackButtonPressed must return synchronously, so the confirmation dialog runs
            // asynchronously on the main thread while the method returns at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool result = await DisplayAlert("Abmelden", "Möchten Sie sich wirklich abmelden?", "Abmelden", "Abbrechen");
                if (result)
                {
                    // The DataManager is stopped before the page is popped, and only when the user
                    // confirms with Abmelden. Cancelling leaves both the page and the data
                    // running.
                    _data.Stop();
                    await this.Navigation.PopAsync();
                }
            });
            // instead of saying "yes, process the pagechange", we say "thanks, we're handling this."
            return true;
        }

    }
}
