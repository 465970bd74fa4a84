/*
 * Holds an observable list of error details, created empty in the constructor. ReportPart's
 * constructor keeps only this list as its ErrorDetails and drops the wrapper.
 */
using PELRAZO.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace PELRAZO.Models.Collections
{
    public class ErrorDetailCollection
    {
        private ObservableCollection<ErrorDetail> errorDetailList;
        public ObservableCollection<ErrorDetail> ErrorDetailList
        {
            get { return errorDetailList; }
            set { errorDetailList = value; }
        }

        public ErrorDetailCollection()
        {
            this.errorDetailList = new ObservableCollection<ErrorDetail>();
        }
    }
}
