/*
 * Holds an observable list of jobs; the constructor creates an empty list and calls
 * CreateMockJobs, which adds nothing, so the list starts empty.
 */
using System.Collections.ObjectModel;

namespace PELRAZO.Models
{
    public class JobCollection
    {
        private ObservableCollection<Job> jobList;
        public ObservableCollection<Job> JobList { get { return jobList; } set { jobList = value; } }

        public JobCollection()
        {

            jobList = new ObservableCollection<Job>();
            CreateMockJobs();
      


        }

        private void CreateMockJobs()
        {
           
        }
    }
}
