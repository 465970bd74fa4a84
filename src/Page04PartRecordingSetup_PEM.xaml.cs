/*
 * Prepares the recording of one part check. A multi-select instruction combo is filled from the
 * current job and, unless the label type code ends in "_mixed", a part combo is filled from the
 * job's part list. Filled inputs tint their parent grid, and the part combo gets a warning tint
 * when its text matches no job part. ConfirmContainer validates the part number, copies the
 * selected instructions and field values into the shared DataManager's currentBaseData, clears
 * both combos and pushes Page05PartRecording with the same DataManager.
 */
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELRAZO.Storage;
using PELRAZO.Models;
using PELRAZO.Models.Collections;

namespace PELRAZO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page04PartRecordingSetup_PEM : PageBase
    {
        public Page04PartRecordingSetup_PEM(DataManager data)
        {
            // The same DataManager is passed on to Page05PartRecording, so values written into its
            // currentBaseData here carry over to that page.
            _data = data;

            InitializeComponent();

            // Instructions are copied into a new collection whose CheckInstructionList becomes the
            // combo's data source.
            CheckInstructionCollection checkInstructionList = new CheckInstructionCollection();
            foreach(CheckInstruction g in _data.currentJob.CheckInstructions)
            {
                checkInstructionList.CheckInstructionList.Add(g);
            }
            cmbCheckInstructions.DisplayMemberPath = "DisplayName";
            // Selected instructions are hidden from the dropdown, unlike the part combo below.
            cmbCheckInstructions.IsSelectedItemsVisibleInDropDown = false;
            cmbCheckInstructions.DataSource = checkInstructionList.CheckInstructionList;

            // For "_mixed" label types the part combo gets no data source, so the part number is
            // typed freely and ConfirmContainer accepts any text.
            if(!_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
            {
                PartCollection partList = new PartCollection();
                foreach (Part e in _data.currentJob.PartList)
                {
                    partList.PartList.Add(e);
                }
                cmbPart.DisplayMemberPath = "partnumber1";
                cmbPart.IsSelectedItemsVisibleInDropDown = true;
                cmbPart.DataSource = partList.PartList;
            }            
                        
            // All four entries share one handler that tints by whether the text is empty.
            txtMachine.TextChanged += Textfield_TextChanged;
            txtTool.TextChanged += Textfield_TextChanged;
            txtAcceptanceBy.TextChanged += Textfield_TextChanged;
            txtContainerCount.TextChanged += Textfield_TextChanged;

            ContainerCount.Hint = "Prüfmenge";

            cmbPart.ValueChanged += Combofield_ValueChanged;
        }

        private void Combofield_ValueChanged(object sender, EventArgs e)
        {
            if (sender == cmbPart)
            {
                // Empty text resets the tint, whatever the label type.
                if (cmbPart.Text.Length > 0)
                {
                    bool success = false;
                    // The match uses exact, case-sensitive Equals, so "ab12" does not match a part
                    // "AB12"; the loop scans every part without stopping at a hit.
                    foreach (Part part in _data.currentJob.PartList)
                    {
                        if (part.partnumber1.Equals(cmbPart.Text))
                        {
                            success = true;
                        }
                    }
                    // In "_mixed" mode any non-empty text gets the same tint as a matching part.
                    if (success|| _data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                    {
                        (cmbPart.Parent as Grid).BackgroundColor = Color.FromHex("BEB");
                    }
                    else
                    {
                        (cmbPart.Parent as Grid).BackgroundColor = Color.FromHex("FEA");
                    }
                }
                else
                {
                    (cmbPart.Parent as Grid).BackgroundColor = Color.Default;
                }
            }
        }

        private void Textfield_TextChanged(object sender, EventArgs e)
        {
            // The handler casts its sender to Entry and that entry's parent to Grid.
            if((sender as Entry).Text.Length > 0)
            {
                ((sender as Entry).Parent as Grid).BackgroundColor = Color.FromHex("BEB");
            }
            else
            {
                ((sender as Entry).Parent as Grid).BackgroundColor = Color.Default;
            }
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            string label = "Nicht angegeben";
            // A location of only whitespace is shown as "Nicht angegeben".
            if (_data.currentBaseData.CheckLocation.Trim() != "") label = _data.currentBaseData.CheckLocation.Trim();

            lblContext1.Text = "Auftrag: " + _data.currentBaseData.JobNumber + ", Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") + ", Schicht: " + _data.currentBaseData.Shift.DisplayName + ", Prüfort: " + label;
            string staff = "";
            // Names are joined with "; ", so two inspectors A and B give "A; B"; an empty list
            // shows the fallback text instead.
            foreach (Staff st in _data.currentBaseData.StaffList)
            {
                if (staff.Length > 0)
                    staff += "; ";
                staff += st.staffname;
            }
            lblContext2.Text = "Prüfer: " + (staff.Length > 0 ? staff : "kein Prüfer angegeben");
            cmbPart.Focus();
        }

        protected override Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }

        protected override bool OnBackButtonPressed()
        {
            // Takes the last page in the navigation stack, removes it and then pops, all on the
            // main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var pages = Navigation.NavigationStack.ToList();
                var previous = pages.ElementAt(pages.Count - 1);
                Navigation.RemovePage(previous);
                await Navigation.PopAsync();
            });

            // Returning true marks the back press as handled, so the default back navigation does
            // not run.
            return true;
        }

        private async void ConfirmContainer(object sender, EventArgs args)
        {
            // Outside "_mixed" mode the part number must equal a job part's partnumber1 before
            // anything else is stored.
            if (!_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
            {
                bool found = false;
                foreach (Part part in _data.currentJob.PartList)
                {
                    if (part.partnumber1.Equals(cmbPart.Text))
                    {
                        _data.currentBaseData.PartNumberForCheck = part.partnumber1;
                        found = true;
                    }
                }
                if (!found)
                {
                    // On a failed match only the alert is shown; no other currentBaseData field
                    // has been changed yet.
                    await DisplayAlert("Die Prüfteilnummer ist nicht korrekt", "Das Prüfteil mit der angegebenen Nummer ist nicht im Auftrag enthalten.", "OK");
                    return;
                }
            } else
            {
                _data.currentBaseData.PartNumberForCheck = cmbPart.Text;
            }
            

            // In token multi-select mode SelectedItem holds a collection of the chosen items, cast
            // for the loop below.
            ObservableCollection<object> selectedInstructions =
                (ObservableCollection<Object>)cmbCheckInstructions.SelectedItem;
            // The list is always replaced, so it ends up empty when no instruction is selected and
            // selectedInstructions is null.
            _data.currentBaseData.CheckInstructions = new List<CheckInstruction>();
            if (selectedInstructions != null)
            {
                foreach (CheckInstruction item in selectedInstructions)
                {
                    // Each chosen instruction becomes a new object with only guid, description and
                    // name copied.
                    CheckInstruction e = new CheckInstruction();
                    e.guid = item.guid;
                    e.description = item.description;
                    e.name = item.name;
                    _data.currentBaseData.CheckInstructions.Add(e);
                }
            }

            // Empty or non-numeric text is stored as 0; for example "12a" gives 0, while "12"
            // gives 12.
            bool isNumeric = int.TryParse(txtContainerCount.Text, out int n);
            if (!isNumeric)
                n = 0;
            _data.currentBaseData.ContainerCount = n;
            _data.currentBaseData.Machine = txtMachine.Text;
            _data.currentBaseData.Tool = txtTool.Text;
            _data.currentBaseData.AcceptanceBy = txtAcceptanceBy.Text;
            // Both selections are cleared only after their values have been stored in
            // currentBaseData.
            cmbCheckInstructions.SelectedIndex = -1;
            cmbPart.SelectedIndex = -1;
            await Navigation.PushAsync(new Page05PartRecording(_data));
        }
    }
}
