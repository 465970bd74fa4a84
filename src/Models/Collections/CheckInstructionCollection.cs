/*
 * Wraps an observable list of check instructions that starts empty. The setter can swap in another
 * list, so change notifications then come from that new list.
 */
using System.Collections.ObjectModel;
using PELRAZO.Models;

namespace PELRAZO.Models.Collections
{
    class CheckInstructionCollection
    {
        private ObservableCollection<CheckInstruction> checkInstructionList;

        public ObservableCollection<CheckInstruction> CheckInstructionList
        {
            get { return checkInstructionList; }
            set { checkInstructionList = value; }
        }

        public CheckInstructionCollection()
        {
            checkInstructionList = new ObservableCollection<CheckInstruction>();
        }
    }
}
