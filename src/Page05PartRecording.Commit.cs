/*
 * Records inspection results for the parts in a container. The commit step checks the chosen part
 * and, in single-part mode, the serial number, then builds a ReportPart from the four count fields
 * and the text fields. If there are no non-OK counts, it stores the record at once. Otherwise it
 * opens an error-detail page and stores the record only if that page closes with OK. Each store
 * reloads the grid from _data for the current container, date and shift, then resets the inputs.
 * The four quick buttons either add to one counter (multi-part mode) or set it to 1 and commit
 * right away.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELRAZO.Utils;
using PELRAZO.Models;
using Syncfusion.SfDataGrid.XForms;
using PELRAZO.Models.Collections;
using PELRAZO.Helpers;

namespace PELRAZO
{
    public partial class Page05PartRecording : PageBase
    {

        /// <summary>
        /// Validates the input, builds one ReportPart and either stores it or hands it to a detail
        /// page; every failed check shows an alert and returns without storing anything.
        /// </summary>
        private async void ConfirmCommit(object sender, EventArgs e)
        {

            //search for specified part number
            Part selectedPart = null;
            // The loop has no break, so if several parts in PartList share the number, the last
            // one wins.
            foreach (Part p in _data.currentJob.PartList)
            {
                if (p.partnumber1.Equals(this.cmbPart.Text))
                {
                    selectedPart = p;
                }
            }

            if (selectedPart == null)
            {
                await this.DisplayAlert("Die Prüfteilnummer ist nicht korrekt", "Das Prüfteil mit der angegebenen Nummer ist nicht im Auftrag enthalten.", "OK");
                return;
            }

            // A serial number is required only in SinglePart mode; null or empty text is rejected.
            if (this._mode == Modes.SinglePart)
            {
                if (string.IsNullOrEmpty(this.txtSerialNumber.Text))
                {
                    await this.DisplayAlert("Seriennummer fehlt", "Für die Erfassung dieses Teils muss die Seriennummer angegeben sein.", "OK");
                    return;
                }

            }

            // Each commit gets a fresh GUID, so committing the same input twice gives two separate
            // records.
            string guid = System.Guid.NewGuid().ToString();

            ReportPart reportPart = new ReportPart();
            reportPart.BaseData = this._data.currentBaseData;
            reportPart.ContainerNumber = this._data.currentBaseData.ContainerNumber;
            reportPart.ContainerCount = this._data.currentBaseData.ContainerCount;
            reportPart.Part = selectedPart;
            reportPart.Guid = guid;
            // Each counter is read through its string form. Example: OK 5, NOK 2, rework OK 3,
            // rework NOK 1 gives CountNotOK 6, CountReworked 4, CountChecked 11, CountFailed 3.
            // Reworked parts count as not OK even when the rework succeeded.
            reportPart.CountOK = Convert.ToInt32(this.txtOKCount.Value.ToString());
            reportPart.CountNotOK = Convert.ToInt32(this.txtNOKCount.Value.ToString()) +
                                    Convert.ToInt32(this.txtReworkNOKCount.Value.ToString()) +
                                    Convert.ToInt32(this.txtReworkOKCount.Value.ToString());
            reportPart.CountReworked = Convert.ToInt32(this.txtReworkOKCount.Value.ToString()) +
                                        Convert.ToInt32(this.txtReworkNOKCount.Value.ToString());
            reportPart.CountReworkedOK = Convert.ToInt32(this.txtReworkOKCount.Value.ToString());
            reportPart.CountReworkedNOK = Convert.ToInt32(this.txtReworkNOKCount.Value.ToString());
            reportPart.CountChecked = Convert.ToInt32(this.txtOKCount.Value.ToString()) +
                                        Convert.ToInt32(this.txtNOKCount.Value.ToString()) +
                                        Convert.ToInt32(this.txtReworkOKCount.Value.ToString()) +
                                        Convert.ToInt32(this.txtReworkNOKCount.Value.ToString());
            reportPart.CountFailed = Convert.ToInt32(this.txtNOKCount.Value.ToString()) +
                                        Convert.ToInt32(this.txtReworkNOKCount.Value.ToString());



            // CountOK plus CountNotOK equals the sum of all four counters, so this rejects only
            // when all of them are zero.
            if (reportPart.CountOK + reportPart.CountNotOK == 0)
            {
                await this.DisplayAlert("Prüfdaten fehlen", "Ihre Eingabe enthält weder i.O. noch n.i.O. Angaben und kann daher nicht übernommen werden", "OK");
                return;
            }
            reportPart.SerialNumber = this.txtSerialNumber.Text;
            reportPart.DeliveryNumber = this.txtDeliveryNumber.Text;
            reportPart.VendorNumber = this.txtVendorNumber.Text;
            reportPart.PackNumber = this.txtPackNumber.Text;
            reportPart.PacktypeNumber = this.txtPacktypeNumber.Text;
            reportPart.ChargeNumber = this.txtChargeNumber.Text;
            reportPart.ProductionNumber = this.txtProductionNumber.Text;
            reportPart.EntryNumber = this.txtEntryNumber.Text;
            reportPart.RefNumber = this.txtRefNumber.Text;
            reportPart.Machine = this.txtMachine.Text;
            reportPart.Tool = this.txtTool.Text;
            reportPart.AcceptanceBy = this.txtAcceptanceBy.Text;
            reportPart.RecordTime = DateTime.Now;
            // The list starts empty so that the detail pages below begin with no error entries.
            reportPart.ErrorDetails.Clear();
            

            // Any non-OK count, including rework OK, sends the record through a detail page
            // instead of storing it directly.
            if (reportPart.CountNotOK != 0)
            {
                
                
                if (this._mode == Modes.SinglePart)
                {
                    
                    // reportPart is passed by ref, and the handler reads the variable when the
                    // page disappears. It therefore stores whatever object the constructor left
                    // there.
                    Page06PartRecordingErrorDetailSingle p = new Page06PartRecordingErrorDetailSingle(this._data, ref reportPart);
                    // Only an OK result stores and reloads; CANCEL drops the record, and the
                    // counter values stay as entered.
                    p.Disappearing += (sender2, e2) =>
                    {
                        switch (p.PageResult)
                        {
                            case Utils.Enums.PageResultsOKCANCEL.CANCEL:
                                break;
                            case Utils.Enums.PageResultsOKCANCEL.OK:
                                this.InsertReportPart(reportPart);
                                this.ReloadList();
                                break;
                        }
                    };
                    
                    // PushAsync completes once the page is shown, not when it closes, so this
                    // method ends while the user is still on the detail page.
                    await Navigation.PushAsync(p);
                    

                    

                }
                else
                {
                    Page05xPartRecordingErrorsDetails p = new Page05xPartRecordingErrorsDetails(this._data, ref reportPart);
                    p.Disappearing += (sender2, e2) =>
                    {
                        switch (p.PageResult)
                        {
                            case Utils.Enums.PageResultsOKCANCEL.CANCEL:
                                break;
                            case Utils.Enums.PageResultsOKCANCEL.OK:
                                this.InsertReportPart(reportPart);
                                this.ReloadList();
                                break;
                        }
                    };
                    
                    await Navigation.PushAsync(p);
                    
                    // Focus is set right after the push, before the detail page is closed. Label
                    // type codes ending in "_mixed" focus the part box, others the serial number
                    // field, the same rule ReloadList uses when clearing cmbPart.
                    if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                    {
                        this.cmbPart.Focus();
                    }
                    else
                    {
                        this.txtSerialNumber.Focus();
                    }
                }
                
            }
            else
            {
                // With no non-OK counts, the record is stored and the list reloaded with no
                // further dialog.
                this.InsertReportPart(reportPart);
                this.ReloadList();
                if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    this.cmbPart.Focus();
                }
                else
                {
                    this.txtSerialNumber.Focus();
                }
            }


        }

        /// <summary>
        /// Replaces the grid rows with the stored records for the current container, date and shift
        /// (the last argument is null). It clears the four counters and the serial and production
        /// numbers. The other text fields keep their values for the next entry.
        /// </summary>
        private void ReloadList()
        {
            this.m_reportParts = this._data.GetReportPartsForContainer(this._data.currentBaseData.ContainerNumber,
                                                                        this._data.currentBaseData.Date,
                                                                        this._data.currentBaseData.Shift,
                                                                        null);
            this.GridParts.ItemsSource = this.m_reportParts.ReportPartList;
            this.GridParts.Refresh();
            this.txtOKCount.Value = 0;
            this.txtNOKCount.Value = 0;
            this.txtReworkOKCount.Value = 0;
            this.txtReworkNOKCount.Value = 0;

            this.txtSerialNumber.Text = "";
            this.txtProductionNumber.Text = "";
            if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed")) this.cmbPart.Text = "";

            // Adds up CountChecked over all rows. Example: ContainerCount 20 with a total of 18
            // shows "18 von 20 geprüft" on the first background, 22 on the second, and exactly 20
            // on the third.
            int iCount = 0;
            foreach (ReportPart rp in this.m_reportParts.ReportPartList)
            {
                iCount += rp.CountChecked;
            }
            lblContainerCount.Text = iCount.ToString() + " von " + this._data.currentBaseData.ContainerCount.ToString() + " geprüft";
            if (iCount < this._data.currentBaseData.ContainerCount) { lblContainerCount.BackgroundColor = Color.FromHex("FEA"); }
            else
            {
                if (iCount > this._data.currentBaseData.ContainerCount) { lblContainerCount.BackgroundColor = Color.FromHex("EAA"); }
                else
                {
                    lblContainerCount.BackgroundColor = Color.FromHex("BAB");
                }
            }

            

        }

        /// <summary>
        /// In MultiPart mode this only adds one to the OK counter; committing is left to the user.
        /// In any other mode it turns the counters into exactly one OK part and commits at once.
        /// </summary>
        private void ConfirmOK(object sender, EventArgs args)
        {
            if (this._mode == Modes.MultiPart)
            {
                this.txtOKCount.Value = Convert.ToInt32(this.txtOKCount.Value.ToString()) + 1;
            }
            else
            {
                this.txtOKCount.Value = 1;
                this.txtNOKCount.Value = 0;
                this.txtReworkOKCount.Value = 0;
                this.txtReworkNOKCount.Value = 0;
                // ConfirmCommit is async void and not awaited. The focus lines below run as soon
                // as it reaches an await that does not finish at once, such as an alert or a page
                // push.
                this.ConfirmCommit(null, null);
                if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    this.cmbPart.Focus();
                }
                else
                {
                    this.txtSerialNumber.Focus();
                }
            }
        }

        /// <summary>
        /// Same pattern as ConfirmOK, for the NOK counter; in single mode the commit always leads
        /// to the error-detail page.
        /// </summary>
        private void ConfirmNOK(object sender, EventArgs args)
        {
            if (this._mode == Modes.MultiPart)
            {
                this.txtNOKCount.Value = Convert.ToInt32(this.txtNOKCount.Value.ToString()) + 1;
            }
            else
            {
                this.txtOKCount.Value = 0;
                this.txtNOKCount.Value = 1;
                this.txtReworkOKCount.Value = 0;
                this.txtReworkNOKCount.Value = 0;
                this.ConfirmCommit(null, null);
                if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    this.cmbPart.Focus();
                }
                else
                {
                    this.txtSerialNumber.Focus();
                }
            }
        }

        /// <summary>
        /// Same pattern for rework OK; because rework counts go into CountNotOK, a single-mode
        /// commit here also opens the detail page.
        /// </summary>
        private void ConfirmReworkOK(object sender, EventArgs e)
        {
            if (this._mode == Modes.MultiPart)
            {
                this.txtReworkOKCount.Value = Convert.ToInt32(this.txtReworkOKCount.Value.ToString()) + 1;
            }
            else
            {
                this.txtOKCount.Value = 0;
                this.txtNOKCount.Value = 0;
                this.txtReworkOKCount.Value = 1;
                this.txtReworkNOKCount.Value = 0;
                this.ConfirmCommit(null, null);
                if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    this.cmbPart.Focus();
                }
                else
                {
                    this.txtSerialNumber.Focus();
                }
            }
        }

        /// <summary>
        /// Same pattern for rework NOK, which counts as checked, not OK, reworked and failed.
        /// </summary>
        private void ConfirmReworkNOK(object sender, EventArgs e)
        {
            if (this._mode == Modes.MultiPart)
            {
                this.txtReworkNOKCount.Value = Convert.ToInt32(this.txtReworkNOKCount.Value.ToString()) + 1;
            }
            else
            {
                this.txtOKCount.Value = 0;
                this.txtNOKCount.Value = 0;
                this.txtReworkOKCount.Value = 0;
                this.txtReworkNOKCount.Value = 1;
                this.ConfirmCommit(null, null);
                if (this._data.currentBaseData.Labeltype.LabeltypeCode.EndsWith("_mixed"))
                {
                    this.cmbPart.Focus();
                }
                else
                {
                    this.txtSerialNumber.Focus();
                }
            }
        }

        /// <summary>
        /// The row is cloned, so the modal detail page works on a copy and not on the object bound
        /// to the grid. Any exception, including a failed cast, is shown with its message and stack
        /// trace.
        /// </summary>
        private async void OnGridLongPressed(object sender, GridLongPressedEventArgs args)
        {
            try
            {
                ReportPart rp = (ReportPart)DataConvert.CloneObject(args.RowData);
                await Navigation.PushModalAsync(new Page05RecordedPartValueDetail(this._data, rp));
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(this.Title + " / OnLongpressed", ex.Message + Environment.NewLine + ex.StackTrace, "OK");
            }
        }

        /// <summary>
        /// Runs on every text change and shows the alert each time the entered text matches the
        /// number set in the base data, compared trimmed and lower-cased. A null or blank
        /// configured number turns the check off.
        /// </summary>
        private async void txtDeliveryNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this._data.currentBaseData.PartCheckUntilDeliveryNumber != null)
            {
                if (this._data.currentBaseData.PartCheckUntilDeliveryNumber.Trim() != "")
                {
                    if (this.txtDeliveryNumber.Text.Trim().ToLower() == this._data.currentBaseData.PartCheckUntilDeliveryNumber.Trim().ToLower())
                    {
                        await this.DisplayAlert("Vorgegebene Lieferscheinnummer gefunden", "Die von Ihnen eben erfasste Lieferscheinnummer entspricht der für " +
                                                 "dieses Werkteil vorgegebenen Lieferscheinnummer", "OK");
                    }
                }
            }
        }
    }
}
