/*
 * Runs a background loop that uploads pending report parts about once a minute, and exposes the
 * same Upload for an on-demand sync. Each pending part is sent either as a delete or as a
 * transfer. On success it moves to the sent store, a failed delete moves to the error store, and a
 * failed transfer stays pending for the next pass. Each result overwrites the shared DataManager's
 * error flag and message, so the last part processed decides what callers see.
 */
using PELRAZO.Models;
using PELRAZO.Network.Requests;
using PELRAZO.Models.Collections;
using System;
using static PELRAZO.Storage.DataManager;

namespace PELRAZO.Storage
{
    public class DataManager_SyncWorker : System.ComponentModel.BackgroundWorker
    {
        /// <summary>
        /// The wait is in milliseconds and counted off in 100 ms steps, so 60000 gives 600 sleeps.
        /// </summary>
        private const int waitInterval = 60 * 1000; // One minute
        private DataManager data = null;
        private Boolean isRunning = true;

        public DataManager_SyncWorker(DataManager _data)
        {
            data = _data;
            WorkerReportsProgress = true;
            DoWork += new System.ComponentModel.DoWorkEventHandler(DataUploadWorker_DoWork);
        }

        public void EndWorker()
        {
            isRunning = false;
        }

        private async void DataUploadWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (isRunning)
            {
                await Upload();


                // Sleeping in short steps lets EndWorker stop the loop within about 100 ms instead
                // of after the full minute.
                int i = 0;
                while (i < waitInterval && isRunning)
                {
                    i += 100;
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Works from a fresh read of the pending store, not from DataManager's in-memory list.
        /// </summary>
        public async System.Threading.Tasks.Task Upload()
        {
            // Upload all pendings
            ReportPartCollection col = await data.LoadReports(RecordingFileTypes.Pending);

            foreach (ReportPart rp in col.ReportPartList)
            {
                if (rp.IsDeleted)
                {
                    // Send delete request
                    DeleteReportPart drp = new DeleteReportPart(rp);
                    DeleteArticleData req = new DeleteArticleData(drp);

                    Response resp = await req.SendRequest();


                    if (!(resp.response_code == "200"))
                    {
                        // Coundnt remove, store back as Error File
                        System.Diagnostics.Debug.WriteLine("Fehler! Teil konnte nicht übertragen werden");

                        data.isErrorOnLastRequest = true;
                        data.lastErrorMessage = resp.response_message;

                        // MoveReportPart is async void and not awaited, so the next part may start
                        // before the move finishes.
                        data.MoveReportPart(rp, RecordingFileTypes.Error);
                    }

                    else
                    {
                        data.isErrorOnLastRequest = false;
                        data.MoveReportPart(rp, RecordingFileTypes.Sent);
                    }
                }
                else
                {
                    TransferReportPart trp = new TransferReportPart(rp);
                    SetArticleData req = new SetArticleData(trp);

                    Response resp = await req.SendRequest();


                    if (!(resp.response_code == "200"))
                    {
                        // Coundnt upload, keep as pending file
                        System.Diagnostics.Debug.WriteLine("Fehler! Teil konnte nicht übertragen werden");
                        
                        data.isErrorOnLastRequest = true;
                        data.lastErrorMessage = resp.response_message;

                    }

                    else
                    {
                        data.isErrorOnLastRequest = false;
                        data.MoveReportPart(rp, RecordingFileTypes.Sent);
                    }

                }
                
            }
        }

    }
}
