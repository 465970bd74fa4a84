using PELRAZO.Models;
using PELRAZO.Models.Collections;
using PELRAZO.Storage.Interfaces;
using PELRAZO.Utils;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELRAZO.Storage
{
    /// <summary>
    /// Central state: the in-memory report list, master data, error status, and the two background
    /// workers.
    /// </summary>
    public class DataManager
    {
        public enum RecordingFileTypes
        {
            Pending = 0,
            Error = 1,
            Sent = 2
        }


        /// <summary>
        /// Static, so every DataManager instance shares the master data.
        /// </summary>
        private static MasterData _masterdata;

        private DataManager_SyncWorker syncWorker;
        private DataManager_MasterDataWorker masterdataWorker;


        /// <summary>
        /// Set only at the end of Start. Sync and Reload do nothing until it is true.
        /// </summary>
        public Boolean isRunning = false;
        public Boolean isMasterdataInitialized = false;

        /// <summary>
        /// Written by both workers and read by the UI. It reflects the last request made by either
        /// worker.
        /// </summary>
        public Boolean isErrorOnLastRequest = false;
        public String lastErrorMessage = "";

        public ReportPartCollection reportParts = new ReportPartCollection();

        public Job currentJob;
        public BaseData currentBaseData;

        public static String CurrentAppVersion
        {
            get { return "4.0.3534.1"; }
        }

        #region Properies

        public MasterData MasterData
        {
            get { return _masterdata; }
        }

        #endregion

        public async Task<MasterData> GetMasterData()
        {
            _masterdata = (MasterData)await StoreManager.ReadObject(new MasterData());
            return _masterdata;
        }

        /// <summary>
        /// The master data worker starts at once; the sync worker only once the reports are
        /// loaded, so no sync moves a file while the in-memory list is still being filled.
        /// </summary>
        public async void Start()
        {
            // Start working-processes
            syncWorker = new DataManager_SyncWorker(this);

            masterdataWorker = new DataManager_MasterDataWorker(this);
            masterdataWorker.RunWorkerAsync();

            // Read Pending Reports
            ReportPartCollection repPending = await LoadReports(RecordingFileTypes.Pending);
            ReportPartCollection repSent = await LoadReports(RecordingFileTypes.Sent);

            // Pending and sent reports are merged into one list, replacing what an earlier start
            // loaded. Reports in the error state are not loaded.
            reportParts.ReportPartList.Clear();
            foreach (ReportPart rp in repPending.ReportPartList)
            {
                reportParts.ReportPartList.Add(rp);
            }
            foreach (ReportPart rp in repSent.ReportPartList)
            {
                reportParts.ReportPartList.Add(rp);
            }
            syncWorker.RunWorkerAsync();

            isRunning = true;
        }

        public async Task Sync()
        {
            if (isRunning) await syncWorker.Upload();
        }

        /// <summary>
        /// Clears the master data and the initialized flag, then wakes the worker early. Callers
        /// wait until DownloadCompleted sets the flag again.
        /// </summary>
        public void Reload()
        {
            if (!isRunning) return;

            isMasterdataInitialized = false;
            _masterdata = null;

            masterdataWorker.Reload();
        }

        /// <summary>
        /// Only sets flags. The workers stop after their current sleep step, and any request in
        /// flight still finishes.
        /// </summary>
        public void Stop()
        {
            masterdataWorker.EndWorker();
            syncWorker.EndWorker();

            isMasterdataInitialized = false;
            _masterdata = null;

            isRunning = false;

        }

        /// <summary>
        /// Compares a null container number and an empty one as equal. Deleted parts are excluded,
        /// and currentJob must not be null.
        /// </summary>
        public ReportPartCollection GetReportPartsForContainer(String containernumber, DateTime d, Shift shift, Part p = null)
        {

            // Iteriate through reportpartlist and select by parameters
            ReportPartCollection returnvalue = new ReportPartCollection();

            foreach (ReportPart rp in reportParts.ReportPartList) {
                if (rp.BaseData.JobId == currentJob.jobid)
                {

                    String wantedContainerNumber = "";
                    String partContainerNumber = "";
                    if (!String.IsNullOrEmpty(containernumber)) wantedContainerNumber = containernumber;
                    if (!String.IsNullOrEmpty(rp.ContainerNumber)) partContainerNumber = rp.ContainerNumber;

                    // Select all with valid parameters
                    if (wantedContainerNumber == partContainerNumber && rp.BaseData.Date == d && rp.BaseData.Shift.ShiftType == shift.ShiftType && !rp.IsDeleted)
                    {

                        // Filter by part, if given
                        if (p == null || rp.Part == p)
                        {
                            returnvalue.ReportPartList.Add(rp);
                        }
                    }
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Retries reading stored master data up to 10 times, 10 ms apart, because the store call
        /// before it is not awaited. It reads even when master data is already loaded, so a new
        /// download replaces it; until a read succeeds the old data stays. The flag is set even if
        /// every attempt returns null, and exceptions are discarded.
        /// </summary>
        public async void DownloadCompleted()
        {
            // Load the class
            try
            {
                int count = 0;
                MasterData stored = null;
                while (stored == null && count < 10)
                {
                    System.Threading.Thread.Sleep(10);
                    stored = (MasterData)await StoreManager.ReadObject(new MasterData());
                    count += 1;
                }
                if (stored != null) _masterdata = stored;

                isMasterdataInitialized = true;
            }
            catch (Exception)
            {
            }


        }

        public async Task<ReportPartCollection> LoadReports(DataManager.RecordingFileTypes type)
        {
            ReportPartCollection col = new ReportPartCollection();
            List<IStorableObject> list = await StoreManager.ReadObjectList(type, new ReportPart());
            foreach (IStorableObject obj in list)
            {
                col.ReportPartList.Add((ReportPart)obj);
            }
            return col;
        }

        /// <summary>
        /// Async void: the move is not awaited, and callers continue before the file is moved.
        /// </summary>
        public async void MoveReportPart(ReportPart part, RecordingFileTypes target)
        {
            await StoreManager.MoveRequestTo(part, target);
        }


        /// <summary>
        /// Only objects whose exact type is ReportPart join the in-memory list. Everything else is
        /// only written to storage.
        /// </summary>
        public async void StoreObjectSingle(IStorableObject obj)
        {
            if (obj.GetType() == typeof(ReportPart))
            {
                reportParts.ReportPartList.Add((ReportPart)obj);
            }

            await StoreManager.StoreObject(obj);
        }

        public async void DeleteObject(IStorableObject obj)
        {
            await StoreManager.DeleteObject(obj);
        }


    }
}
