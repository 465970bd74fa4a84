/*
 * Keeps an observable list of report parts together with naming helpers: a file name built from
 * the full type name, a constant folder name and the runtime type. The class does not implement
 * IStorableObject, unlike ReportPart and MasterData.
 */
using PELRAZO.Storage.Abstracts;
using System;
using System.Collections.ObjectModel;

namespace PELRAZO.Models.Collections
{
    public class ReportPartCollection
    {
        private ObservableCollection<ReportPart> reportPartList;

        public ObservableCollection<ReportPart> ReportPartList
        {
            get { return reportPartList; }
            set { reportPartList = value; }
        }

        public ReportPartCollection()
        {
            this.reportPartList = new ObservableCollection<ReportPart>();
        }

        public string GetName()
        {
            // The full type name plus ".txt", for example
            // "PELRAZO.Models.Collections.ReportPartCollection.txt".
            return GetType().ToString() + ".txt";
        }

        /// <summary>
        /// Returns the same folder name whatever the list holds.
        /// </summary>
        public string GetPath()
        {
            return "REPORTPARTS";
        }

        /// <summary>
        /// GetType gives the runtime type, so a subclass would report itself here and in GetName.
        /// </summary>
        public Type GetObjectType()
        {
            return GetType();
        }
    }
}
