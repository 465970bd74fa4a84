/*
 * Records inspection results for the parts of the current job and shows them in a grid with a
 * totals row. The constructor reads a stored app property to pick the single-part layout (serial
 * number entry) or the multi-part layout (four count inputs and a commit button). It then fills
 * the part picker from the job, shows or hides the base-data fields by label view code, and
 * prefills them from the base data. OnAppearing builds the context labels and sets the picker and
 * focus. InsertReportPart, EditReportPart and DeleteReportPart store records through the
 * DataManager and then refresh or rebuild the grid, whose status column is coloured by the
 * QueryCellStyle handler.
 */
namespace PELRAZO
{
    using PELRAZO.Helpers;
    using PELRAZO.Models;
    using PELRAZO.Models.Collections;
    using PELRAZO.Storage;

    using System;
    using System.Linq;
    using System.Threading;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Syncfusion.SfDataGrid.XForms;
    using Syncfusion.SfNumericTextBox.XForms;
    using Syncfusion.XForms.Buttons;
    using Syncfusion.XForms.ComboBox;
    using Syncfusion.XForms.TextInputLayout;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page05PartRecording : PageBase
    {
        /// <summary>
        /// The layout mode is chosen once in the constructor. SinglePart shows the serial number
        /// field and grid column 4. MultiPart shows the four count inputs, the commit button and
        /// grid column 3.
        /// </summary>
        enum Modes
        {
            SinglePart,
            MultiPart
        }

        /// <summary>
        /// Set to the DataManager's report part collection after each insert.
        /// </summary>
        private ReportPartCollection m_reportParts = null;

        /// <summary>
        /// Stays SinglePart unless the constructor finds the multi-part property true.
        /// </summary>
        private Modes _mode = Modes.SinglePart;

        public Page05PartRecording(DataManager data)
        {
            InitializeComponent();
            _data = data;

            // Initialization from app.properties
            if (Convert.ToBoolean(Application.Current.Properties["usemultipartmode"]))
            {
                // This line runs only when the stored "usemultipartmode" value converts to true,
                // either as a bool or as a string such as "True". A null value converts to false,
                // so the page keeps SinglePart.
                _mode = Modes.MultiPart;
            }

            // The counts start at zero here and are zeroed again in both mode branches below.
            txtOKCount.Value = 0;
            txtNOKCount.Value = 0;
            txtReworkOKCount.Value = 0;
            txtReworkNOKCount.Value = 0;

            // The picker is bound to the PartList of a new PartCollection that holds the same part
            // objects as the current job's part list.
            var partCollection = new PartCollection();

            foreach (var part in _data.currentJob.PartList)
            {
                partCollection.PartList.Add(part);
            }

            // The picker shows each part by its partnumber1 property and keeps the chosen item
            // visible in its drop-down.
            cmbPart.DisplayMemberPath = "partnumber1";
            cmbPart.IsSelectedItemsVisibleInDropDown = true;
            cmbPart.DataSource = partCollection.PartList;

            this.ReloadList();

            // The title placeholders are filled from the summary columns whose Name matches. Five
            // columns sum the count properties, and RowCount counts Guid values. For example, two
            // rows with CountOK 3 and 2 show "5 OK" and "Anzahl der Zeilen: 2".
            var tableSummaryRow = new GridTableSummaryRow();
            tableSummaryRow.Title = "{CountChecked} geprüft, {CountOK} OK, {CountNotOK} NOK, {CountReworked} nachg., {CountFailed} gesperrt  -  Anzahl der Zeilen: {RowCount}";
            tableSummaryRow.ShowSummaryInRow = true;
            tableSummaryRow.Position = Position.Bottom;
            tableSummaryRow.SummaryColumns.Add(new GridSummaryColumn() { Name = "CountChecked", MappingName = "CountChecked", Format = "{Sum}", SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate });
            tableSummaryRow.SummaryColumns.Add(new GridSummaryColumn() { Name = "CountOK", MappingName = "CountOK", Format = "{Sum}", SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate });
            tableSummaryRow.SummaryColumns.Add(new GridSummaryColumn() { Name = "CountNotOK", MappingName = "CountNotOK", Format = "{Sum}", SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate });
            tableSummaryRow.SummaryColumns.Add(new GridSummaryColumn() { Name = "CountReworked", MappingName = "CountReworked", Format = "{Sum}", SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate });
            tableSummaryRow.SummaryColumns.Add(new GridSummaryColumn() { Name = "CountFailed", MappingName = "CountFailed", Format = "{Sum}", SummaryType = Syncfusion.Data.SummaryType.DoubleAggregate });
            tableSummaryRow.SummaryColumns.Add(new GridSummaryColumn() { Name = "RowCount", MappingName = "Guid", Format = "{Count}", SummaryType = Syncfusion.Data.SummaryType.CountAggregate });
            GridParts.TableSummaryRows.Add(tableSummaryRow);

            // The multi-part layout hides the serial number and shows the count inputs and commit
            // button. The grid columns are chosen by position, so they depend on the XAML column
            // order. The first two layout rows get heights of 150 and 70 to hold the count area.
            if (_mode == Modes.MultiPart)
            {
                SerialNumber.IsVisible = false;

                txtOKCount.Value = 0;
                txtNOKCount.Value = 0;
                txtReworkOKCount.Value = 0;
                txtReworkNOKCount.Value = 0;

                GridParts.Columns[3].IsHidden = false;
                GridParts.Columns[4].IsHidden = true;

                btnCommit.IsVisible = true;

                txtOKCount.IsVisible = true;
                txtNOKCount.IsVisible = true;
                txtReworkOKCount.IsVisible = true;
                txtReworkNOKCount.IsVisible = true;

                sftOKCount.IsVisible = true;
                sftNOKCount.IsVisible = true;
                sftReworkOKCount.IsVisible = true;
                sftReworkNOKCount.IsVisible = true;

                CGrid.RowDefinitions[0].Height = 150;
                CGrid.RowDefinitions[1].Height = 70;
            }
            else
            {
                // The single-part layout mirrors the multi-part one. Setting row 1 to height 0
                // collapses the count area, and column 4 replaces column 3.
                txtOKCount.Value = 0;
                txtNOKCount.Value = 0;
                txtReworkOKCount.Value = 0;
                txtReworkNOKCount.Value = 0;

                SerialNumber.IsVisible = true;

                btnCommit.IsVisible = false;

                txtOKCount.IsVisible = false;
                txtNOKCount.IsVisible = false;
                txtReworkOKCount.IsVisible = false;
                txtReworkNOKCount.IsVisible = false;

                sftOKCount.IsVisible = false;
                sftNOKCount.IsVisible = false;
                sftReworkOKCount.IsVisible = false;
                sftReworkNOKCount.IsVisible = false;

                GridParts.Columns[3].IsHidden = true;
                GridParts.Columns[4].IsHidden = false;

                CGrid.RowDefinitions[0].Height = 100;
                CGrid.RowDefinitions[1].Height = 0;
            }

            this.GridParts.GridStyle = new DataHeaderGrid();

            // Only the view code "PEM" changes field visibility here. It shows machine, tool and
            // acceptance, and hides the delivery, vendor, production, pack, packtype, charge,
            // entry and reference fields. Any other code keeps the visibility set in XAML.
            switch (_data.currentBaseData.Labeltype.LabeltypeViewCode)
            {
                case "PEM":
                    Machine.IsVisible = true;
                    txtMachine.IsVisible = true;

                    Tool.IsVisible = true;
                    txtTool.IsVisible = true;

                    AcceptanceBy.IsVisible = true;
                    txtAcceptanceBy.IsVisible = true;

                    txtDeliveryNumber.IsVisible = false;
                    DeliveryNumber.IsVisible = false;
                    txtDeliveryNumber.IsVisible = false;

                    VendorNumber.IsVisible = false;
                    txtVendorNumber.IsVisible = false;

                    ProductionNumber.IsVisible = false;
                    txtProductionNumber.IsVisible = false;

                    PackNumber.IsVisible = false;
                    txtPackNumber.IsVisible = false;

                    PacktypeNumber.IsVisible = false;
                    txtPacktypeNumber.IsVisible = false;

                    ChargeNumber.IsVisible = false;
                    txtChargeNumber.IsVisible = false;

                    EntryNumber.IsVisible = false;
                    txtEntryNumber.IsVisible = false;

                    RefNumber.IsVisible = false;
                    txtRefNumber.IsVisible = false;

                    break;
                default:

                    break;
            }

            // Each base-data value is copied into its field. A non-empty value locks the field, so
            // values entered on earlier pages cannot be changed here. A null or empty value leaves
            // the field editable.
            txtMachine.Text = _data.currentBaseData.Machine;
            if (!string.IsNullOrEmpty(txtMachine.Text))
                txtMachine.IsEnabled = false;

            txtTool.Text = _data.currentBaseData.Tool;
            if (!string.IsNullOrEmpty(txtTool.Text))
                txtTool.IsEnabled = false;

            txtAcceptanceBy.Text = _data.currentBaseData.AcceptanceBy;
            if (!string.IsNullOrEmpty(txtAcceptanceBy.Text))
                txtAcceptanceBy.IsEnabled = false;

            txtDeliveryNumber.Text = _data.currentBaseData.DeliveryNumber;
            if (!string.IsNullOrEmpty(txtDeliveryNumber.Text))
                txtDeliveryNumber.IsEnabled = false;

            txtVendorNumber.Text = _data.currentBaseData.VendorNumber;
            if (!string.IsNullOrEmpty(txtVendorNumber.Text))
                txtVendorNumber.IsEnabled = false;

            txtPackNumber.Text = _data.currentBaseData.PackNumber;
            if (!string.IsNullOrEmpty(txtPackNumber.Text))
                txtPackNumber.IsEnabled = false;

            txtPacktypeNumber.Text = _data.currentBaseData.PacktypeNumber;
            if (!string.IsNullOrEmpty(txtPacktypeNumber.Text))
                txtPacktypeNumber.IsEnabled = false;

            txtChargeNumber.Text = _data.currentBaseData.ChargeNumber;
            if (!string.IsNullOrEmpty(txtChargeNumber.Text))
                txtChargeNumber.IsEnabled = false;

            txtEntryNumber.Text = _data.currentBaseData.EntryNumber;
            if (!string.IsNullOrEmpty(txtEntryNumber.Text))
                txtEntryNumber.IsEnabled = false;

            txtRefNumber.Text = _data.currentBaseData.RefNumber;
            if (!string.IsNullOrEmpty(txtRefNumber.Text))
                txtRefNumber.IsEnabled = false;

            // The handler is attached at the end of the constructor, after the grid style is set.
            this.GridParts.QueryCellStyle += GridParts_QueryCellStyle;
        }

        /// <summary>
        /// Column 0 holds each row's Status text, and the handler paints that cell in a colour
        /// chosen by the text. Background and foreground get the same colour, so the cell shows as
        /// a solid block and hides its text.
        /// </summary>
        private void GridParts_QueryCellStyle(object sender, QueryCellStyleEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                // A null cell value converts to an empty string. That value, like any text other
                // than the three listed, leaves the default style.
                switch (Convert.ToString(e.CellValue))
                {
                    case "red":
                        e.Style.BackgroundColor = Color.OrangeRed;
                        e.Style.ForegroundColor = Color.OrangeRed;
                        break;
                    case "green":
                        e.Style.BackgroundColor = Color.FromHex("3E3");
                        e.Style.ForegroundColor = Color.FromHex("3E3");
                        break;
                    case "yellow":
                        e.Style.BackgroundColor = Color.Gold;
                        e.Style.ForegroundColor = Color.Gold;
                        break;
                }
            }

            // The event is marked handled for every cell of every column, including cells whose
            // style was not changed.
            e.Handled = true;
        }

        // When the page is loaded, the label gets initialized with the text retrieved from the other pages.
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A location that is empty or only whitespace shows as "Nicht angegeben".
            string locationText = "Nicht angegeben";
            if (_data.currentBaseData.CheckLocation.Trim() != "")
                locationText = _data.currentBaseData.CheckLocation.Trim();

            // Set labels of context
            lblContext1.Text = "Auftrag: " + _data.currentBaseData.JobNumber +
                               ", Datum: " + _data.currentBaseData.Date.ToString("dd.MM.yy") +
                               ", Schicht: " + _data.currentBaseData.Shift.DisplayName +
                               ", Prüfort: " + locationText;
            // Staff names are joined with "; ". For example, two inspectors A and B give "Prüfer:
            // A; B". An empty list shows "Kein Prüfer angegeben".
            string staffText = "";
            foreach (Staff s in _data.currentBaseData.StaffList)
            {
                if (staffText.Length > 0) staffText += "; ";
                staffText += s.staffname;
            }
            lblContext2.Text = "Prüfer: " + (staffText.Length > 0 ? staffText : "Kein Prüfer angegeben");
            // The prefix comes from the label type. For example, ContainerLabel "Box" with number
            // "123" gives "Box-Nummer: 123". A null or empty number keeps the "Keine Nummer
            // angegeben" text.
            string containerNumberText = _data.currentBaseData.Labeltype.ContainerLabel + "-Nummer: Keine Nummer angegeben";
            if(!string.IsNullOrEmpty(_data.currentBaseData.ContainerNumber))
                containerNumberText = _data.currentBaseData.Labeltype.ContainerLabel + "-Nummer: " + _data.currentBaseData.ContainerNumber;
            lblContext2.Text += ",  " + containerNumberText;

            // For label codes ending in "_mixed", the part number is copied into the reference
            // field, overwriting any value prefilled in the constructor. The picker text is then
            // cleared on the next line, so the picker stays empty and enabled. For other codes,
            // the picker is fixed to that part number and disabled.
            if (_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
            {
                txtRefNumber.Text = cmbPart.Text = _data.currentBaseData.PartNumberForCheck;
                cmbPart.Text = "";
            }
            else
            {
                cmbPart.Text = _data.currentBaseData.PartNumberForCheck;
                cmbPart.IsEnabled = false;
            }

            // Focus goes to the picker for "_mixed" label codes in either mode. Otherwise it goes
            // to the serial number in single-part mode, or to the delivery number in multi-part
            // mode.
            if (_mode == Modes.SinglePart)
            {
                if (_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    cmbPart.Focus();
                }
                else
                {
                    txtSerialNumber.Focus();
                }
            }
            else
            {
                if (_data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    cmbPart.Focus();
                }
                else
                {
                    txtDeliveryNumber.Focus();
                    if (txtDeliveryNumber.Text != null)
                    {
                        // Cursor 0 plus a selection length equal to the text length selects the
                        // whole text. The null check guards the Length access.
                        txtDeliveryNumber.CursorPosition = 0;
                        txtDeliveryNumber.SelectionLength = txtDeliveryNumber.Text.Length;
                    }
                }
            }
        }

        protected override Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }

        /// <summary>
        /// A background thread sleeps 100 ms and then moves focus on the main thread, so the focus
        /// change runs after this click handler has returned. Unlike OnAppearing, this ignores
        /// "_mixed" label codes and always uses the per-mode entry field.
        /// </summary>
        private void PartCompletedClicked(object sender, EventArgs e)
        {
            var t = new Thread((x) =>
            {
                Thread.Sleep(100);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (_mode == Modes.SinglePart)
                    {
                        txtSerialNumber.Focus();
                    }
                    else
                    {
                        txtDeliveryNumber.Focus();
                        if (txtDeliveryNumber.Text != null)
                        {
                            txtDeliveryNumber.CursorPosition = 0;
                            txtDeliveryNumber.SelectionLength = txtDeliveryNumber.Text.Length;
                        }
                    }
                });
            });

            t.Start();
        }

        /// <summary>
        /// The status follows a precedence: any failed count gives "red", otherwise any not-OK
        /// count gives "yellow", otherwise "green". For example, CountFailed 0 and CountNotOK 2
        /// give "yellow". The status is set before storing, so the stored record and the column 0
        /// colour match.
        /// </summary>
        private void InsertReportPart(ReportPart reportPart)
        {
            // Insert ReportPart in DB

            if (reportPart.CountFailed > 0)
            {
                reportPart.Status = "red"; // red^blocked
            }
            else
            {
                if (reportPart.CountNotOK > 0)
                {
                    reportPart.Status = "yellow";
                }
                else
                {
                    reportPart.Status = "green";
                }
            }

            _data.StoreObjectSingle(reportPart);

            m_reportParts = _data.reportParts;

            GridParts.Refresh();
        }

        /// <summary>
        /// The status is not recomputed here. The record is stored and then replaces the list entry
        /// at index, which must be a valid position in ReportPartList. Refresh is enough because
        /// the row count does not change.
        /// </summary>
        private void EditReportPart(int index, ReportPart reportPart)
        {
            // Edit ReportPart in DB

            _data.StoreObjectSingle(reportPart);

            _data.reportParts.ReportPartList[index] = reportPart;

            GridParts.Refresh();
        }

        private void DeleteReportPart(int index, ReportPart reportPart)
        {
            // Deletion is a soft delete: the record is stored with IsDeleted set in the pending
            // folder (one already sent goes back there), so the next upload sends the delete, and
            // only the in-memory list loses the row itself. ReloadList then rebuilds the grid
            // because the row count changed.
            reportPart.IsDeleted = true;
            _data.MoveReportPart(reportPart, DataManager.RecordingFileTypes.Pending);

            _data.reportParts.ReportPartList.Remove(reportPart);

            ReloadList();
        }

        /// <summary>
        /// Returning true cancels the system back navigation at once. The confirmation dialog runs
        /// later on the main thread, and the page is popped only if the user confirms.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
                var result = await DisplayAlert("Aktuelle Erfassung beenden", "Diese Aktion beendet die aktuelle Erfassung und geht zurück zur Container- und Prüfteileauswahl.", "Aktuelle Erfassung beenden", "Abbrechen");
                if (result)
                    await Navigation.PopAsync();
            });

            return true;
        }
    }
}
