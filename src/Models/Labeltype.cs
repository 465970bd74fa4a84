/*
 * Describes a label type by name, code and display code, with a container label that defaults to
 * "Container". The four-argument constructor takes code, viewcode, name and containerlabel in that
 * order, which differs from the property order.
 */
using System;

namespace PELRAZO.Models
{
    [Serializable()]
    public class Labeltype
    {
        public string LabeltypeName { get; set; }
        public string LabeltypeCode { get; set; }

        public string LabeltypeViewCode { get; set; }

        public string ContainerLabel { get; set; } = "Container";
        public Labeltype() { }

        public Labeltype(String code, String viewcode, String name, String containerlabel)
        {
            LabeltypeName = name;
            LabeltypeCode = code;
            ContainerLabel = containerlabel;
            LabeltypeViewCode = viewcode;
        }
    }
}
