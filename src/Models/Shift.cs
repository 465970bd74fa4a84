/*
 * Wraps a shift type and maps it to a German display name. Any value outside the three named
 * members, including the default 0, shows "Unbekannt".
 */
using System;

namespace PELRAZO.Models
{
    [Serializable()]
    public class Shift
    {

        public enum Shifts
        {
            /// <summary>
            /// The values are 1, 2 and 4. DisplayName matches only single members, so a combined
            /// value such as 3 falls to the default name, and TransferReportPart sends ToString,
            /// which for 3 is "3".
            /// </summary>
            EARLY = 1,
            LATE = 2,
            NIGHT = 4
        }

        public Shifts ShiftType { get; set; }

        public string DisplayName
        {
            get
            {
                string Displayname = "Unbekannt";
                switch (ShiftType)
                {
                    case Shifts.EARLY: { Displayname = "Frühschicht"; break; }
                    case Shifts.LATE:  { Displayname = "Spätschicht"; break; }
                    case Shifts.NIGHT: { Displayname = "Nachtschicht"; break; }
                }
                return Displayname;
            }
        }

        public Shift(Shifts shiftType)
        {
            ShiftType = shiftType;
        }

        public Shift() { }
    }
}
