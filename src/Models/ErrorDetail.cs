/*
 * Records one defect on a part: catalogue number, description, note and checked flag. It keeps
 * three counters that can be set and derives read-only totals from them.
 */
using System;

namespace PELRAZO.Models
{
    [Serializable()]
    public class ErrorDetail
    {
        public string cataloguenumber { get; set; }

        public string errordescription { get; set; }

        public int countreworkedok { get ; set; } = 0;
        public int countreworkednok { get; set; } = 0;
        public int countdirectfailed { get; set; } = 0;

        /// <summary>
        /// Totals are recomputed on each read. Example: reworkedok 2, reworkednok 1 and
        /// directfailed 3 give countreworked 3, countnotok 6 and countfailed 4.
        /// </summary>
        public int countnotok { get => countreworked + countdirectfailed; }
        public int countreworked { get => countreworkedok + countreworkednok; }
        public int countfailed { get => countreworkednok + countdirectfailed; }

        public string note { get; set; }
        public bool ischecked { get; set; }

        public ErrorDetail(string catalogueNumber, string errorDescription)
        {
            cataloguenumber = catalogueNumber;
            errordescription = errorDescription;
        }

        public ErrorDetail() {}
    }
}
