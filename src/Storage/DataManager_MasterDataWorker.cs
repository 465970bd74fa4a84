using PELRAZO.Models;
using PELRAZO.Network.Requests;
using PELRAZO.Storage.Interfaces;
using PELRAZO.Utils;
using System;
using System.Xml;

namespace PELRAZO.Storage
{
    public class DataManager_MasterDataWorker : System.ComponentModel.BackgroundWorker
    {
        /// <summary>
        /// 3,600,000 ms. The wait below counts 100 ms steps, so the worker reacts to a stop or
        /// reload within about 100 ms.
        /// </summary>
        private const int waitInterval = 60 * 60 * 1000;        // One hour
        private DataManager data = null;
        private Boolean isRunning = true;
        private Boolean reloadData = false;
        

        public DataManager_MasterDataWorker(DataManager _data)
        {
            data = _data;
            WorkerReportsProgress = true;
            DoWork += new System.ComponentModel.DoWorkEventHandler(DataDownloadWorker_DoWork);
        }
        public void EndWorker()
        {
            isRunning = false;
        }
        /// <summary>
        /// Async void handler: BackgroundWorker treats the work as finished at the first await. The
        /// loop then continues on whatever thread resumes it.
        /// </summary>
        private async void DataDownloadWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            // Run as long as worker is running
            while (isRunning)
            {
                // Send request now
                GetMasterData request = new GetMasterData();

                // An exception, such as a response that cannot be parsed, is flagged as the error of
                // the last request, and the loop goes on to the next wait.
                try
                {
                    Response resp = await request.SendRequest();

                    if (resp.response_code == "200")
                    {
                        // Parse xml to masterdata object if not null or empty
                        if (!String.IsNullOrEmpty(resp.response_xml.InnerXml))
                        {
                            XmlDocument doc = new XmlDocument();
                            // The server's masterdata children are copied under a fresh root that
                            // carries the XML schema namespaces. The result is then deserialised
                            // as MasterData.
                            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><masterdata xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></masterdata>");


                            foreach (XmlNode child in resp.response_xml.SelectSingleNode("masterdata").ChildNodes)
                            {
                                XmlNode node = doc.ImportNode(child, true);
                                doc.DocumentElement.AppendChild(node);
                            }

                            MasterData masterdata = (MasterData)Conv.XMLStringToStorableObject(doc.OuterXml, typeof(MasterData));
                            // Not awaited. DownloadCompleted polls storage because this write may
                            // not have finished yet.
                            data.StoreObjectSingle(masterdata);

                            // When download completed do some callback
                            data.DownloadCompleted();
                        }

                    }
                    else
                    {
                        data.isErrorOnLastRequest = true;
                        data.lastErrorMessage = resp.response_message;
                    }

                }
                catch (Exception ex)
                {
                    data.isErrorOnLastRequest = true;
                    data.lastErrorMessage = ex.Message;
                }


                // Wait one hour - dont waste the device battery to long
                int i = 0;
                // Cleared before the wait, so a reload requested during the download is lost.
                reloadData = false;
                while (i < waitInterval && isRunning)
                {
                    i += 100;
                    System.Threading.Thread.Sleep(100);

                    // Check, if we need to wait for the next interval
                    if (reloadData)
                    {
                        break;
                    }
                }
            }
        }

        public void Reload()
        {
            reloadData = true;
        }
    }
}
