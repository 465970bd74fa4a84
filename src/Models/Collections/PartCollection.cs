/*
 * Holds an observable list of parts that starts empty and can be replaced wholesale through the
 * property setter.
 */
using System.Collections.ObjectModel;

namespace PELRAZO.Models.Collections
{
    public class PartCollection
    {
        private ObservableCollection<Part> partList;

        public ObservableCollection<Part> PartList
        {
            get { return partList; }
            set { partList = value; }
        }

        public PartCollection()
        {
            this.partList = new ObservableCollection<Part>();
        }
    }
}
