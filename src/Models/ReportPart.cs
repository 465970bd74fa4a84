/*
 * Records one inspection result for a part: identifying numbers, the job context in BaseData,
 * counters, error details, acceptance and status. As an IStorableObject it supplies list keys
 * built from the type name with _Sent, _Error and _Pending suffixes. It also supplies a file name
 * held in the public FileName field. TransferReportPart copies these values into the lowercase
 * shape used for transfer.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using PELRAZO.Models.Collections;
using PELRAZO.Storage.Abstracts;
using PELRAZO.Storage.Interfaces;

namespace PELRAZO.Models
{
    [Serializable()]
    [XmlRoot("ReportPart")]
    [XmlInclude(typeof(BaseData))]
    [XmlInclude(typeof(Part))]
    [XmlInclude(typeof(Person))]
    [XmlInclude(typeof(ReportPart))]
    [XmlInclude(typeof(ErrorDetail))]
    [XmlInclude(typeof(ErrorDetailCollection))]
    public class ReportPart : ARecordingData, IStorableObject
    {
        public string Guid { get; set; }
        /// <summary>
        /// Most string fields default to empty rather than null, so TransferReportPart copies empty
        /// strings for unentered values. Guid, PacktypeNumber and Status have no default and stay
        /// null.
        /// </summary>
        public string SerialNumber { get; set; } = "";
        public BaseData BaseData { get; set; }
        public string ContainerNumber { get; set; } = "";
        public string DeliveryNumber { get; set; } = "";
        public string VendorNumber { get; set; } = "";
        public string EntryNumber { get; set; } = "";
        public string PackNumber { get; set; } = "";
        public string RefNumber { get; set; } = "";
        public string ChargeNumber { get; set; } = "";
        public string ProductionNumber { get; set; } = "";
        public string Machine { get; set; } = "";
        public string Tool { get; set; } = "";
        public Part Part { get; set; }
        /// <summary>
        /// Left unset, this is DateTime.MinValue.
        /// </summary>
        public DateTime RecordTime { get; set; }
        /// <summary>
        /// Plain settable counters, not derived here from ErrorDetails.
        /// </summary>
        public int CountChecked { get; set; }
        public int CountOK { get; set; }
        public int CountNotOK { get; set; }
        public int CountReworked { get; set; }
        public int CountReworkedOK { get; set; }
        public int CountReworkedNOK { get; set; }
        public int CountFailed { get; set; }

        public int ContainerCount { get; set; }
        public string PacktypeNumber { get; set; }

        /// <summary>
        /// A public field, so XmlSerializer writes it as well. GetFileName and SetFileName read and
        /// write it.
        /// </summary>
        public string FileName = "";

        [XmlArray("ErrorDetailsList")]
        [XmlArrayItem("ErrorDetails")]
        public ObservableCollection<ErrorDetail> ErrorDetails { get; set; }

        public string AcceptanceBy { get; set; } = "";

        public string Status { get; set; }

        public bool IsDeleted { get; set; } = false;

        /// <summary>
        /// Part and ErrorDetails are created here so they start non-null. BaseData stays null until
        /// assigned, and TransferReportPart's constructor dereferences it.
        /// </summary>
        public ReportPart()
        {
            this.Part = new Part();
            ErrorDetails = new ErrorDetailCollection().ErrorDetailList;
        }

        public string GetName()
        {
            return GetType().Name;
        }

        public Type GetObjectType()
        {
            return GetType();
        }

        public string GetSentFileListKey()
        {
            // For this class the result is "ReportPart_Sent". A subclass would put its own type
            // name first.
            return this.GetType().Name + "_Sent";
        }

        public string GetErrorFileListKey()
        {
            return this.GetType().Name + "_Error";
        }

        public string GetPendingFileListKey()
        {
            return this.GetType().Name + "_Pending";
        }

        public string GetFileName()
        {
            return FileName;
        }

        public void SetFileName(string filename)
        {
            FileName = filename;
        }
    }
}
