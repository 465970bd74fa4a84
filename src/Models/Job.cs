/*
 * Describes one job: identifiers, dates and the client, vendor and location addresses, plus
 * attached check instructions, parts and staff. The XML attributes tell XmlSerializer which
 * wrapper and item element names to use for each list. The Spaced properties pad values with
 * spaces for display. Only the four-argument constructor creates empty instruction and part lists.
 * The parameterless one leaves all three lists null until a serializer or caller fills them, and
 * no constructor here creates stafflist.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    [XmlRoot("job")]
    [XmlInclude(typeof(CheckInstruction))]
    [XmlInclude(typeof(Part))]
    public class Job
    {
        public int jobid { get; set; }
        public string jobnumber { get; set; }
        public string startdate { get; set; }
        public string enddate { get; set; }
        public string clientcode { get; set; }
        public string locationcode { get; set; }
        public string officecode { get; set; }
        public string clientstreet { get; set; }
        public string clientzipcode { get; set; }
        public string clientcity { get; set; }
        public string vendorname { get; set; }
        public string vendorstreet { get; set; }
        public string vendorzipcode { get; set; }
        public string vendorcity { get; set; }
        public string locationname { get; set; }
        public string locationstreet { get; set; }
        public string locationzipcode { get; set; }
        public string locationcity { get; set; }

        // new FORMAT JobList View
        public string SpacedClientName
        {
            get
            {
                // A null name concatenates as empty, giving a string of two spaces.
                return " " + clientname + " ";
            }
        }
        public string SpacedLocationName
        {
            get
            {
                return " " + locationname + " ";
            }
        }
        public string SpacedJobNumber
        {
            get
            {
                return " " + jobnumber + " ";
            }
        }
        public string SpacedClientCode
        {
            get
            {
                return " " + clientcode + " ";
            }
        }
        public string SpacedStartDate
        {
            get
            {
                // DateTime.Parse reads startdate with the current culture and throws on null or
                // unparsable text. The result is a leading space, then day.month.year, two spaces
                // and 24-hour time, with no trailing space, unlike the other Spaced properties.
                return " " + DateTime.Parse(startdate).ToString("dd.MM.yyyy  HH:mm") ;
            }
        }

        [XmlArray("checkinstructions")]
        [XmlArrayItem("checkinstruction")]
        public List<CheckInstruction> CheckInstructions { get; set; }

        [XmlArray("partlist")]
        [XmlArrayItem("part")]
        public List<Part> PartList { get; set; }

        [XmlArray("stafflist")]
        [XmlArrayItem("staff")]
        public List<Staff > stafflist { get; set; }

        /// <summary>
        /// Starts as "TEST". Neither constructor sets it, so SpacedClientName shows that value
        /// until a serializer or caller assigns one.
        /// </summary>
        public string clientname { get; set; } = "TEST";

        public Job() { }

        public Job(int jobid, string jobnumber, string clientcode, string startdate)
        {
            this.jobid = jobid;
            this.jobnumber = jobnumber;
            this.clientcode = clientcode;
            this.startdate = startdate;
            this.CheckInstructions = new List<CheckInstruction>();
            this.PartList = new List<Part>();
        }
    }
}
