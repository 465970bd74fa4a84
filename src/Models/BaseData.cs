/*
 * Shared data model for jobs and shifts, serialized with XmlSerializer; the XmlInclude attributes
 * make the Job and Shift types known to the serializer wherever a BaseData is written or read.
 */
using PELRAZO.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PELRAZO.Storage.Interfaces;
using System.Xml.Serialization;
using PELRAZO.Models;
using PELRAZO.Storage.Abstracts;

namespace PELRAZO.Models
{
    [Serializable]
    [XmlInclude(typeof(Job))]
    [XmlInclude(typeof(Shift))]
    public class BaseData
    {
        public Labeltype Labeltype;

        //common attributes
        public int JobId { get; set; }
        public String JobNumber { get; set; }
        public DateTime Date { get; set; }
        public Shift Shift { get; set; }
        /// <summary>
        /// These public fields start as empty strings, so an unset value is written as an empty
        /// element rather than being left out as a null string would be.
        /// </summary>
        public string ContainerNumber = "";
        public string DeliveryNumber = "";
        public int ContainerCount = 0;
        public string VendorNumber = "";
        public string PackNumber = "";
        public string PacktypeNumber = "";
        public string ChargeNumber = "";
        public string Machine = "";
        public string Tool = "";
        public string AcceptanceBy = "";
        public string EntryNumber = "";
        public string RefNumber = "";


        public string PartNumberForCheck { get; set; }
        public string PartCheckUntilDeliveryNumber { get; set; }
        public string CheckLocation { get; set; }

        /// <summary>
        /// Written as a StaffList element with one Staff child per entry.
        /// </summary>
        [XmlArray("StaffList")]
        [XmlArrayItem("Staff")]
        public ObservableCollection<Staff> StaffList { get;set; }

        /// <summary>
        /// No initializer, so this stays null until assigned, and a null list is left out of the
        /// XML.
        /// </summary>
        [XmlArray("CheckInstructionList")]
        [XmlArrayItem("CheckInstruction")]
        public List<CheckInstruction> CheckInstructions { get; set; }

    }
}
