/*
 * A Xamarin.Forms page where a user enters or scans the data for one container before recording a
 * part check. The constructor fills the check-instruction and part combos from the current job,
 * hooks every input to handlers that colour its surrounding grid, and builds the location and
 * vendor (or client) address labels. OnAppearing refreshes the job and staff context each time the
 * page shows. Scans typed into txtScanFeld are routed into fields by their first letter.
 * ConfirmContainer validates the part and container number, copies all inputs into
 * currentBaseData, clears the form and pushes Page05PartRecording with the same DataManager.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Collections.Generic;
using Plugin.DeviceInfo;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELRAZO.Models;
using PCLStorage;
using System.Linq;
using PELRAZO.Storage;
using PELRAZO.Models.Collections;

namespace PELRAZO {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page04PartRecordingSetup_VDA4902 : PageBase {

        /// <summary>
        /// _data is set before InitializeComponent, and all control setup comes after it, because
        /// the named controls only exist once InitializeComponent has run.
        /// </summary>
        public Page04PartRecordingSetup_VDA4902(DataManager data) {

            _data = data;

            InitializeComponent();

            // Builds a new list holding the job's CheckInstruction objects, so the combo's data
            // source is a separate list from the job's own.
            CheckInstructionCollection tempCheckInstructions = new CheckInstructionCollection();

            foreach(CheckInstruction ci in _data.currentJob.CheckInstructions) {
                tempCheckInstructions.CheckInstructionList.Add(ci);
            }

            cmbCheckInstructions.DisplayMemberPath = "DisplayName";
            cmbCheckInstructions.IsSelectedItemsVisibleInDropDown = false;
            cmbCheckInstructions.DataSource = tempCheckInstructions.CheckInstructionList;

            // For label types whose code ends with "_mixed", the part combo gets no data source,
            // so part numbers are typed or scanned freely and ConfirmContainer skips the job
            // lookup.
            if (!_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed")) {

                PartCollection tempParts = new PartCollection();

                foreach (Part p in _data.currentJob.PartList) {
                    tempParts.PartList.Add(p);
                }

                cmbPart.DisplayMemberPath = "partnumber1";
                cmbPart.IsSelectedItemsVisibleInDropDown = true;
                cmbPart.DataSource = tempParts.PartList;

            }

            // Textfield_TextChanged casts the sender to Entry and its Parent to Grid, so each of
            // these entries must sit directly inside a Grid.
            txtContainerNumber.TextChanged += Textfield_TextChanged;
            txtDeliveryNumber.TextChanged += Textfield_TextChanged;
            cmbPart.ValueChanged += Combofield_ValueChanged;
            txtContainerCount.TextChanged += Textfield_TextChanged;
            txtVendorNumber.TextChanged += Textfield_TextChanged;
            txtPackNumber.TextChanged += Textfield_TextChanged;
            txtPacktypeNumber.TextChanged += Textfield_TextChanged;
            txtChargeNumber.TextChanged += Textfield_TextChanged;

            ((Grid)txtScanFeld.Parent).BackgroundColor = Color.FromHex("EEF"); 

            // Null or empty job fields stay "", so the Trim calls below never run on null.
            string tempName = "";
            string tempStreet = "";
            string tempZipcode = "";
            string tempCity = "";

            if (!string.IsNullOrEmpty(_data.currentJob.locationname)) {
                tempName = _data.currentJob.locationname;
            }

            if (!string.IsNullOrEmpty(_data.currentJob.locationstreet)) {
                tempStreet = _data.currentJob.locationstreet;
            }

            if (!string.IsNullOrEmpty(_data.currentJob.locationzipcode)) {
                tempZipcode = _data.currentJob.locationzipcode;
            }

            if (!string.IsNullOrEmpty(_data.currentJob.locationcity)) {
                tempCity = _data.currentJob.locationcity;
            }

            string address = "";

            address += tempName.Trim();

            // Example: name "Werk A", street "Hauptstr. 1", zip "12345", city "Berlin" gives "Werk
            // A", a newline, then "Hauptstr. 1, 12345 Berlin"; with only a zip, the result is just
            // "12345".
            if (address.Length > 0)
                address += Environment.NewLine;

            address += tempStreet.Trim();

            // The outer Trim drops the joining space when zip or city is empty, so a city "Berlin"
            // alone yields "Berlin".
            string address2 = (tempZipcode.Trim() + " " + tempCity.Trim()).Trim();

            // The non-short-circuit & on two bool comparisons gives the same result as && here; ",
            // " is only added when text exists on both sides.
            if ((address.Length > 0) & (address2.Length > 0))
                address += ", ";

            address += address2;

            LabelCustomer.Text = address;

            // Resets the temporaries so the vendor or client address cannot pick up location
            // values.
            tempName = "";
            tempStreet = "";
            tempZipcode = "";
            tempCity = "";

            // bei einem leeren Lieferanten=Kundendaten auf Lieferanten schreiben
            if (!string.IsNullOrEmpty(_data.currentJob.vendorname)) {

                if (!string.IsNullOrEmpty(_data.currentJob.vendorname)) {
                    tempName = _data.currentJob.vendorname;
                }

                if (!string.IsNullOrEmpty(_data.currentJob.vendorstreet)) {
                    tempStreet = _data.currentJob.vendorstreet;
                }

                if (!string.IsNullOrEmpty(_data.currentJob.vendorzipcode)) {
                    tempZipcode = _data.currentJob.vendorzipcode;
                }

                if (!string.IsNullOrEmpty(_data.currentJob.vendorcity)) {
                    tempCity = _data.currentJob.vendorcity;
                }

                string vendoraddress = "";

                vendoraddress += tempName.Trim();

                if (vendoraddress.Length > 0)
                    vendoraddress += Environment.NewLine;

                vendoraddress += tempStreet.Trim();

                // Unlike the location address, ", " is appended whenever anything precedes it, so
                // a name with no street, zip or city yields the name, a newline and a trailing ",
                // ".
                if (vendoraddress.Length > 0)
                    vendoraddress += ", ";

                vendoraddress += (tempZipcode.Trim() + " " + tempCity.Trim()).Trim();

                LabelVendor.Text = vendoraddress;

            } else {

                // With an empty vendor name, the client's address fills LabelVendor instead.
                if (!string.IsNullOrEmpty(_data.currentJob.clientname)) {
                    tempName = _data.currentJob.clientname;
                }

                if (!string.IsNullOrEmpty(_data.currentJob.clientstreet)) {
                    tempStreet = _data.currentJob.clientstreet;
                }

                if (!string.IsNullOrEmpty(_data.currentJob.clientzipcode)) {
                    tempZipcode = _data.currentJob.clientzipcode;
                }

                if (!string.IsNullOrEmpty(_data.currentJob.clientcity)) {
                    tempCity = _data.currentJob.clientcity;
                }

                string vendoraddress = "";

                vendoraddress += tempName.Trim();

                if (vendoraddress.Length > 0)
                    vendoraddress += Environment.NewLine;

                vendoraddress += tempStreet.Trim();

                if (vendoraddress.Length > 0)
                    vendoraddress += ", ";

                vendoraddress += (tempZipcode.Trim() + " " + tempCity.Trim()).Trim();

                LabelVendor.Text = vendoraddress;

            }


        }

        /// <summary>
        /// Runs every time the page becomes visible, including on return from Page05PartRecording,
        /// so the context labels are rebuilt and focus goes back to the container number.
        /// </summary>
        protected override void OnAppearing() {

            base.OnAppearing();

            string checklocation = "Nicht angegeben";
            // A location of only whitespace counts as empty and shows "Nicht angegeben".
            if (_data.currentBaseData.CheckLocation.Trim() != "") checklocation = _data.currentBaseData.CheckLocation.Trim();

            lblContext1.Text = "Auftrag: " + _data.currentBaseData.JobNumber + ", Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") + ", Schicht: " + _data.currentBaseData.Shift.DisplayName + ", Prüfort: " + checklocation;

            string checker = "";

            // Staff names are joined with "; ", e.g. two staff "A" and "B" give "A; B"; with no
            // staff, the fallback text is used.
            foreach (Staff s in _data.currentBaseData.StaffList) {

                if (checker.Length > 0)
                    checker += "; ";

                checker += s.staffname;

            }

            if (checker.Length == 0)
                checker += "kein Prüfer angegeben";

            lblContext2.Text = "Prüfer: " + checker;

            lblPartDescription.Text = "";

            txtContainerNumber.Focus();
        }

        protected override Label GetConnectionStateLabel() {
            return lblConnectionStatus;
        }

        /// <summary>
        /// Compares every job part's partnumber1 with the combo text; if several match, the last
        /// one wins. The grid turns "BEB" when a part matched or the label type is mixed, "FAA"
        /// when no part matched, and white when the text is empty.
        /// </summary>
        private void Combofield_ValueChanged(object sender, EventArgs e) {

            if (sender == cmbPart) {

                if (cmbPart.Text.Length > 0) {

                    Part p = null;
                    bool found = false;
                    foreach (Part part in _data.currentJob.PartList) {
                        if (part.partnumber1.Equals(cmbPart.Text)) {
                            p = part;
                            found = true;
                        }

                    }

                    if ((found) || (_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))) {

                        // In mixed mode p stays null when no part matches, so reading its fields
                        // throws and the catch blanks both labels.
                        try {

                            lblPartDescription.Text = p.partdescription;
                            lblPartNumber2.Text = p.partnumber2;


                        } catch {

                            lblPartDescription.Text = "";
                            lblPartNumber2.Text = "";
                        }

                        ((Grid)cmbPart.Parent).BackgroundColor = Color.FromHex("BEB");

                    } else {

                        lblPartDescription.Text = "";
                        lblPartNumber2.Text = "";

                        ((Grid)cmbPart.Parent).BackgroundColor = Color.FromHex("FAA");

                    }

                } else {

                    lblPartDescription.Text = "";
                    lblPartNumber2.Text = "";

                    ((Grid)cmbPart.Parent).BackgroundColor = Color.White;

                }

            }
                  

        }

        /// <summary>
        /// Shared by all text entries: a non-empty text turns the parent grid "BEB", an empty one
        /// turns it white.
        /// </summary>
        private void Textfield_TextChanged(object sender, EventArgs e) {

            if (((Entry)sender).Text.Length > 0) {
                ((Grid)((Entry)sender).Parent).BackgroundColor = Color.FromHex("BEB");

            } else {
                ((Grid)((Entry)sender).Parent).BackgroundColor = Color.White;
            }

        }

        /// <summary>
        /// Returning true stops the default back handling; instead the last page in the navigation
        /// stack is removed and then PopAsync runs, both on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed() {

            Device.BeginInvokeOnMainThread(async () => {

                var pages = Navigation.NavigationStack.ToList();
                var previous = pages.ElementAt(pages.Count - 1);
                Navigation.RemovePage(previous);
                await Navigation.PopAsync();
            });

            return true;

        }

        /// <summary>
        /// Waits 100 ms on a background thread before moving focus on the main thread, letting the
        /// current event finish before txtContainerCount takes focus.
        /// </summary>
        private void PartCompletedClicked(object sender, EventArgs e) {

            Thread focusThread = new Thread(delegate (object x) {

                Thread.Sleep(100);

                MainThread.BeginInvokeOnMainThread(() => {
                    txtContainerCount.Focus();
                });


            });

            focusThread.Start();

        }

        private async void ConfirmContainer(object sender, EventArgs args) {

            // Outside mixed mode, the typed part number must equal a job part's partnumber1; the
            // matching part's number and check-until delivery number are stored. With no match, an
            // alert shows and nothing else is changed.
            if (!_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed")) {

                // beim Prüfen, ob die ge-entry-e Teilenummer auftragsbezogen gültig ist,
                // auch gleich die InformationPrüfung bis Lieferscheinnummer aus dem Parts-Objekt für Berrabietungszwecke übertragen

                bool found = false;

                foreach (Part p in _data.currentJob.PartList) {

                    if (p.partnumber1.Equals(cmbPart.Text)) {
                        _data.currentBaseData.PartNumberForCheck = p.partnumber1;
                        _data.currentBaseData.PartCheckUntilDeliveryNumber = p.part_checkuntil_deliverynumber;
                        found = true;
                    }

                }

                if (!found) {
                    await DisplayAlert("Die Artikelnummer ist nicht korrekt", "Der Artikel mit der angegebenen Nummer ist nicht im Auftrag enthalten.", "OK");
                    return;
                }

            } else {

                // In mixed mode the text is stored as typed and PartCheckUntilDeliveryNumber keeps
                // its earlier value.
                _data.currentBaseData.PartNumberForCheck = cmbPart.Text;

            }

            // Label codes starting with "VDA" need a container number of exactly 10 characters;
            // empty or e.g. 9 characters ("123456789") shows the alert and stops.
            if (_data.currentBaseData.Labeltype.LabeltypeCode.StartsWith("VDA")) {

                if (string.IsNullOrEmpty(txtContainerNumber.Text)) {
                    await DisplayAlert("Due HU-Nummer ist nicht korrekt", "Die HU-Nummer muss 10-stellig sein." + Environment.NewLine + "Bitte prüfen Sie Ihre Eingabe.", "OK");
                    return;
                } else {
                    if (txtContainerNumber.Text.Length != 10) {
                        await DisplayAlert("Due HU-Nummer ist nicht korrekt", "Die HU-Nummer muss 10-stellig sein." + Environment.NewLine + "Bitte prüfen Sie Ihre Eingabe.", "OK");
                        return;

                    }
                }


            }           

            // SelectedItem of the multi-select combo is cast to ObservableCollection<object>. If
            // nothing is selected the cast yields null, and the loop below is skipped, leaving an
            // empty instruction list.
            ObservableCollection<object> items = (ObservableCollection<object>)cmbCheckInstructions.SelectedItem;

            // A new list on each confirmation, so instructions chosen for earlier containers do
            // not accumulate.
            _data.currentBaseData.CheckInstructions = new List<CheckInstruction>();

            if (items != null) {

                foreach (CheckInstruction i in items) {

                    // Only guid and description are carried into new CheckInstruction objects.
                    CheckInstruction add = new CheckInstruction();
                    add.guid = i.guid;
                    add.description = i.description;
                    _data.currentBaseData.CheckInstructions.Add(add);

                }

            }

            _data.currentBaseData.ContainerNumber = txtContainerNumber.Text;
            _data.currentBaseData.DeliveryNumber = txtDeliveryNumber.Text;

            // A count that is not an integer, such as "" or "12a", is stored as 0.
            bool isNumeric = int.TryParse(txtContainerCount.Text, out int n);
            if (!isNumeric)
                n = 0;

            _data.currentBaseData.ContainerCount = n;
            _data.currentBaseData.VendorNumber = txtVendorNumber.Text;
            _data.currentBaseData.PackNumber = txtPackNumber.Text;
            _data.currentBaseData.PacktypeNumber = txtPacktypeNumber.Text;
            _data.currentBaseData.ChargeNumber = txtChargeNumber.Text;

            // Values are cleared only after being stored in currentBaseData, so the form is empty
            // for the next container when the user returns from the recording page.
            txtContainerNumber.Text = "";
            txtContainerCount.Text = "";
            txtDeliveryNumber.Text = "";
            txtVendorNumber.Text = "";
            txtPackNumber.Text = "";
            txtPacktypeNumber.Text = "";
            txtChargeNumber.Text = "";

            lblPartDescription.Text = "";
            lblPartNumber2.Text = "";

            // Clears both selection and text so the next container starts with no part chosen.
            cmbPart.SelectedIndex = -1;
            cmbPart.Text = "";


            // Passing the same DataManager lets the recording page read the values just stored.
            await Navigation.PushAsync(new Page05PartRecording(_data));


        }

        /// <summary>
        /// Disables the scan field, then after 100 ms on the main thread routes the scanned text by
        /// its first letter and strips that letter.
        /// </summary>
        private void OnScanCompleted(object sender, EventArgs e) {

            txtScanFeld.IsEnabled = false;

            Thread scanThread = new Thread(delegate (object x) {

                Thread.Sleep(100);

                MainThread.BeginInvokeOnMainThread(() => {

                    // Null text is treated as "", which matches no prefix. A string starts with
                    // one letter only, so at most one branch below runs; e.g. "N4711" sets the
                    // delivery number to "4711", and "Q12" sets the count to "12".
                    string code = (txtScanFeld.Text ?? "");

                    // Lieferscheinnummer-Barcode
                    if (code.StartsWith("N")) {
                        txtDeliveryNumber.Text = txtScanFeld.Text.Substring(1);
                    }
                    // Sachnummer-Barcode
                    if (code.StartsWith("P")) {
                        // The part number goes into the combo text, which ConfirmContainer later
                        // checks against the job's parts.
                        cmbPart.Text = txtScanFeld.Text.Substring(1);
                    }
                    // Q-Barcode
                    if (code.StartsWith("Q")) {
                        txtContainerCount.Text = txtScanFeld.Text.Substring(1);
                    }             
                    // V-Barcode (Lieferantennummer)
                    if (code.StartsWith("V")) {
                        txtVendorNumber.Text = txtScanFeld.Text.Substring(1);
                    }
                    // S-Barcode (Packstücknummmer)
                    if (code.StartsWith("S")) {
                        txtPackNumber.Text = txtScanFeld.Text.Substring(1);
                    }
                    // B-Barcode (Packmittel Kunde)
                    if (code.StartsWith("B")) {
                        txtPacktypeNumber.Text = txtScanFeld.Text.Substring(1);
                    }
                    // H-Barcode (Chargennummer)
                    if (code.StartsWith("H")) {
                        txtChargeNumber.Text = txtScanFeld.Text.Substring(1);
                    }



                    // The field is cleared and re-enabled, then after another 100 ms the part
                    // drop-down is closed and focus returns to the scan field so the next scan
                    // lands there.
                    txtScanFeld.Text = "";
                    txtScanFeld.IsEnabled = true;

                    Thread refocusThread = new Thread(delegate (object y) {

                        Thread.Sleep(100);

                        MainThread.BeginInvokeOnMainThread(() => {
                            cmbPart.IsDropDownOpen = false;
                            txtScanFeld.Focus();
                        });


                    });

                    refocusThread.Start();


                });
             

            });

            scanThread.Start();

        }

    }
}
