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
        /// it throws when description or name is null, which the parameterless constructor leaves
        /// them as.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string txt = name;
                if (description.Trim().Length > 0)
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
