/*
 * Flattens a ReportPart into the lowercase, text-heavy shape serialized as a reportpart element.
 * The constructor takes job id, date, shift, location, check instructions and staff from BaseData,
 * keeping only instruction guids and staff ids. It formats times as text and copies the counters,
 * identifying numbers and error details. rp.BaseData, rp.Part and their lists must be non-null, or
 * the constructor throws NullReferenceException.
 */
using PELRAZO.Models.Collections;
using PELRAZO.Storage.Abstracts;
using PELRAZO.Storage.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    [XmlType("reportpart")]
    [XmlInclude(typeof(BaseData))]
    [XmlInclude(typeof(Part))]
    [XmlInclude(typeof(Person))]
    [XmlInclude(typeof(ReportPart))]
    [XmlInclude(typeof(ErrorDetail))]
    [XmlInclude(typeof(ErrorDetailCollection))]
    public class TransferReportPart
    {
        public string guid { get; set; }
        public string containernumber { get; set; } = "";
        public string serialnumber { get; set; } = "";
        public string deliverynumber { get; set; } = "";
        public string packnumber { get; set; } = "";
        public string packtypenumber { get; set; } = "";
        public string chargenumber { get; set; } = "";
        public string vendornumber { get; set; } = "";
        public string entrynumber { get; set; } = "";
        public string refnumber { get; set; } = "";
        public string checklocation { get; set; } = "";
        public string productionnumber { get; set; } = "";
        /// <summary>
        /// Receives the same value as productionnumber, because the constructor writes
        /// ProductionNumber to both.
        /// </summary>
        public string prodductionnumber { get; set; } = "";
        public string machine { get; set; } = "";
        public string tool { get; set; } = "";
        public string partguid { get; set; }
        public string jobid { get; set; }
        public string reportdate { get; set; }
        public string reportshift { get; set; }

        [XmlArray("checkinstructions")]
        [XmlArrayItem("checkinstruction")]
        public List<string> CheckInstructions { get; set; }

        [XmlArray("stafflist")]
        [XmlArrayItem("staff")]
        public List<string> stafflist { get; set; }

        public string recordtime { get; set; }
        public int countchecked { get; set; }
        public int countok { get; set; }
        public int countnotok { get; set; }
        public int countreworked { get; set; }
        public int countreworkedok { get; set; }
        /// <summary>
        /// There is no field for reworked-not-OK pieces, so that number travels only in each
        /// ErrorDetail's countreworkednok.
        /// </summary>
        public int countfailed { get; set; }

        [XmlArray("errordetailslist")]
        [XmlArrayItem("errordetails")]
        public List<ErrorDetail> ErrorDetails { get; set; }

        public string acceptanceby { get; set; } = "";

        /// <summary>
        /// The constructor sets this to the text "false" and does not read rp.IsDeleted.
        /// </summary>
        public string isdeleted { get; set; } = "false";

        public TransferReportPart(ReportPart rp)
        {
            guid = rp.Guid;
            partguid = rp.Part.partguid;
            jobid = rp.BaseData.JobId.ToString();
            // The parts are not zero-padded, so month 3 and day 5 end in "-3-5" rather than
            // "-03-05".
            reportdate = rp.BaseData.Date.Year.ToString() + "-" + rp.BaseData.Date.Month.ToString() + "-" + rp.BaseData.Date.Day.ToString();
            // This is the enum member name, such as "EARLY", not the German DisplayName.
            reportshift = rp.BaseData.Shift.ShiftType.ToString();
            checklocation = rp.BaseData.CheckLocation;

            CheckInstructions = new List<string>();
            foreach (CheckInstruction CI in rp.BaseData.CheckInstructions)
            {
                CheckInstructions.Add(CI.guid);
            }

            stafflist = new List<string>();
            foreach (Staff s in rp.BaseData.StaffList)
            {
                stafflist.Add(s.id);
            }

            // The time uses the same unpadded style: hour 9, minute 5 and second 7 give "9:5:7"
            // after the date and a space. Only the components are read, so DateTimeKind plays no
            // part.
            recordtime = rp.RecordTime.Year.ToString() + "-" + rp.RecordTime.Month.ToString() + "-" + rp.RecordTime.Day.ToString() + " " +
                                              rp.RecordTime.Hour.ToString() + ":" + rp.RecordTime.Minute.ToString() + ":" + rp.RecordTime.Second.ToString();

            countchecked = rp.CountChecked;
            countok = rp.CountOK;
            countnotok = rp.CountNotOK;
            countreworked = rp.CountReworked;
            countreworkedok = rp.CountReworkedOK;
            countfailed = rp.CountFailed;

            containernumber = rp.ContainerNumber;
            serialnumber = rp.SerialNumber;
            deliverynumber = rp.DeliveryNumber;
            vendornumber = rp.VendorNumber;
            packnumber = rp.PackNumber;
            packtypenumber = rp.PacktypeNumber;
            chargenumber = rp.ChargeNumber;
            entrynumber = rp.EntryNumber;
            refnumber = rp.RefNumber;
            productionnumber = rp.ProductionNumber;
            prodductionnumber = rp.ProductionNumber;
            machine = rp.Machine;
            tool = rp.Tool;
            acceptanceby = rp.AcceptanceBy;
            isdeleted = "false";


            // The new list holds the same ErrorDetail instances, so later changes to those objects
            // show through both report shapes.
            ErrorDetails = new List<ErrorDetail>();
            foreach (ErrorDetail ed in rp.ErrorDetails)
            {
                ErrorDetails.Add(ed);
            }
        }

        /// <summary>
        /// XmlSerializer requires a parameterless constructor.
        /// </summary>
        public TransferReportPart() { }
    }
}
