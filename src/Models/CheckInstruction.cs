using System;

namespace PELRAZO.Models
{
    [Serializable]
    public class CheckInstruction 
    {
        public string description { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public int id { get; set; }

        /// <summary>
        /// Joins name and description with " - " only when both are non-blank, for example "A - B";
        /// a missing (null) name or description counts as blank.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string txt = name ?? "";
                if (!string.IsNullOrWhiteSpace(description))
                {
                    if (txt.Trim().Length > 0) txt += " - ";
                    txt += description.Trim();
                }
                return txt;
            }
        }

        public CheckInstruction(string description)
        {
            this.description = description;
        }

        public CheckInstruction()
        { }
    }
    
}
