/*
 * Collects the header data for one container check before recording starts, and writes it into the
 * shared DataManager's currentBaseData. The constructor fills the check-instruction and part
 * dropdowns from currentJob and wires change handlers. These handlers recolor each field's parent
 * Grid as the user types. OnAppearing shows the job and staff context. ConfirmContainer validates
 * the part number against the job, unless the label type code ends with "_mixed". It then stores
 * all inputs, clears some fields and pushes Page05PartRecording with the same DataManager.
 */
using PELRAZO.Models;
using PELRAZO.Models.Collections;
using PELRAZO.Storage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELRAZO
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page04PartRecordingSetup : PageBase
	{
		public Page04PartRecordingSetup (DataManager data) 
		{
            _data = data;
            InitializeComponent ();
            
            CheckInstructionCollection checkInstructionList = new CheckInstructionCollection();

            // The job's instructions are copied into a fresh collection used as the dropdown
            // source, so the job's own list is never bound to the control.
            foreach (CheckInstruction checkInstruction in _data.currentJob.CheckInstructions)
            {
                checkInstructionList.CheckInstructionList.Add(checkInstruction);
            }

            cmbCheckInstructions.DisplayMemberPath = "DisplayName";
            cmbCheckInstructions.IsSelectedItemsVisibleInDropDown = false;
            cmbCheckInstructions.DataSource = checkInstructionList.CheckInstructionList;

            // For "_mixed" label types the part dropdown gets no data source, so the part number
            // is typed freely and is never checked against the job.
            if (!_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
            {
                PartCollection partList = new PartCollection();

                foreach (Part part in _data.currentJob.PartList)
                {
                    partList.PartList.Add(part);
                }

                cmbPart.DisplayMemberPath = "partnumber1";
                cmbPart.IsSelectedItemsVisibleInDropDown = true;
                cmbPart.DataSource = partList.PartList;
            }

            // Each of these entries must sit directly inside a Grid, because Textfield_TextChanged
            // casts the sender's Parent to Grid.
            txtContainerNumber.TextChanged += Textfield_TextChanged;
            txtDeliveryNumber.TextChanged += Textfield_TextChanged;
            txtEntryNumber.TextChanged += Textfield_TextChanged;
            txtChargeNumber.TextChanged += Textfield_TextChanged;
            txtPackNumber.TextChanged += Textfield_TextChanged;
            txtRefNumber.TextChanged += Textfield_TextChanged;
            txtVendorNumber.TextChanged += Textfield_TextChanged;
            txtPacktypeNumber.TextChanged += Textfield_TextChanged;
            txtContainerCount.TextChanged += Textfield_TextChanged;
            cmbPart.ValueChanged += Combofield_ValueChanged;
        }

        /// <summary>
        /// Gives the part field's Grid the default color when the field is empty. It gets one color
        /// when the typed text exactly matches a partnumber1 in the job, or when the label type is
        /// "_mixed". It gets a second color otherwise. The comparison is case-sensitive, so "ab12"
        /// does not match "AB12".
        /// </summary>
        void Combofield_ValueChanged(object sender, EventArgs e)
        {
            if (sender == cmbPart)
            {
                if (cmbPart.Text.Length > 0)
                {
                    bool found = false;

                    foreach (Part part in _data.currentJob.PartList)
                    {
                        if (part.partnumber1.Equals(cmbPart.Text))
                        {
                            found = true;
                        }
                    }

                    if (found || _data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                    { 
                        ((Grid)cmbPart.Parent).BackgroundColor = Color.FromHex("BEB");
                    }
                    else
                    {
                        ((Grid)cmbPart.Parent).BackgroundColor = Color.FromHex("FEA");
                    }
                }
                else
                {
                    ((Grid)cmbPart.Parent).BackgroundColor = Color.Default;
                }
            }
        }

        /// <summary>
        /// Shared by all nine text entries; any non-empty text counts as filled, with no check of
        /// its content.
        /// </summary>
        void Textfield_TextChanged(object sender, EventArgs e)
        {
            if (((Entry)sender).Text.Length > 0)
            { 
                ((Grid)((Entry)sender).Parent).BackgroundColor = Color.FromHex("BEB");
            }
            else
            {
                ((Grid)((Entry)sender).Parent).BackgroundColor = Color.Default;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A CheckLocation that is empty or only whitespace is shown as the placeholder text
            // instead.
            string checkLocation = "Nicht angegeben";

            if (_data.currentBaseData.CheckLocation.Trim() != "")
                checkLocation = _data.currentBaseData.CheckLocation.Trim();

            this.lblContext1.Text = "Auftrag: " + _data.currentBaseData.JobNumber + ", Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") + ", Schicht: " + _data.currentBaseData.Shift.DisplayName + ", Prüfort: " + checkLocation;

            string checker = "";

            // Joins staff names with "; ", so staff A and B give "A; B"; with no staff the
            // placeholder text is shown.
            foreach (Staff staff in _data.currentBaseData.StaffList)
            {
                if (checker.Length > 0)
                    checker += "; ";

                checker += staff.staffname;
            }

            this.lblContext2.Text = "Prüfer: " + (checker.Length > 0 ? checker : "kein Prüfer angegeben");
            // Focus goes to the container number, which ConfirmContainer clears after each
            // container.
            this.txtContainerNumber.Focus();
        }

        /// <summary>
        /// Supplies this page's status label to PageBase.
        /// </summary>
        protected override Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }

        /// <summary>
        /// Returning true stops the platform's own back handling; the navigation-stack changes run
        /// on the main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var pages = this.Navigation.NavigationStack.ToList();
                var previous = pages.ElementAt(pages.Count - 1);
                this.Navigation.RemovePage(previous);

                await this.Navigation.PopAsync();
            });

            return true;
        }

        async void ConfirmContainer(object sender, EventArgs args)
        {
            if (!_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
            {
                // Prüfen ob Teilenummer zugewiesen ist
                bool found = false;

                // The loop does not stop at the first match; with duplicate part numbers the
                // stored value is the same text either way.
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
                    await DisplayAlert("Die Prüfteilnummer ist nicht korrekt", "Das Prüfteil mit der angegebenen Nummer ist nicht im Auftrag enthalten.", "OK");
                    return;
                }
            }
            else
            {
                _data.currentBaseData.PartNumberForCheck = cmbPart.Text;
            }

            // SelectedItem is treated as the multi-selection collection; with nothing selected it
            // is null, the type test fails and CheckInstructions stays an empty list.
            var selectedInstructions = (ObservableCollection<object>)cmbCheckInstructions.SelectedItem;

            _data.currentBaseData.CheckInstructions = new List<CheckInstruction>();

            if (selectedInstructions is ObservableCollection<object>)
            {
                foreach (CheckInstruction checkInstruction in selectedInstructions)
                {
                    // Only guid, description and name are copied into new instances, so other
                    // fields of the job's instructions are not carried over.
                    CheckInstruction cI = new CheckInstruction();
                    cI.guid = checkInstruction.guid;
                    cI.description = checkInstruction.description;
                    cI.name = checkInstruction.name;
                    _data.currentBaseData.CheckInstructions.Add(cI);
                }
            }

            _data.currentBaseData.ContainerNumber = txtContainerNumber.Text;
            _data.currentBaseData.DeliveryNumber = txtDeliveryNumber.Text;
            int number;
            // Empty or non-numeric input such as "12a" stores a ContainerCount of 0.
            bool isNumeric = int.TryParse(txtContainerCount.Text, out number);

            if (!isNumeric)
                number = 0;

            _data.currentBaseData.ContainerCount = number;
            _data.currentBaseData.VendorNumber = txtVendorNumber.Text;
            _data.currentBaseData.PackNumber = txtPackNumber.Text;
            _data.currentBaseData.PacktypeNumber = txtPacktypeNumber.Text;
            _data.currentBaseData.ChargeNumber = txtChargeNumber.Text;
            _data.currentBaseData.EntryNumber = txtEntryNumber.Text;
            _data.currentBaseData.RefNumber = txtRefNumber.Text;
                
            // Only the delivery number, container number and both dropdown selections are reset.
            // Vendor, pack, charge, entry, ref and pack-type values stay filled for the next
            // container.
            txtDeliveryNumber.Text = "";
            txtContainerNumber.Text = "";
            cmbCheckInstructions.SelectedIndex = -1;
            cmbPart.SelectedIndex = -1;
            await this.Navigation.PushAsync(new Page05PartRecording(_data));
        }
    }
}
