using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PELRAZO.Models;
using PELRAZO.Storage;
using PELRAZO.Network.Requests;
using PELRAZO.Models.Collections;

namespace PELRAZO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageBase : ContentPage
    {
        /// <summary>
        /// Assigned by each subclass (ShowInfo hands it on to the Info page). SyncMaster and Sync
        /// dereference it.
        /// </summary>
        protected DataManager _data;
        protected System.Threading.Thread _threadConnectionStatus;
        protected bool _threadConnectionStatusRunning;

        public PageBase()
        {
            InitializeComponent();
        
        }

        /// <summary>
        /// Exposes the manager that the page handlers read and write.
        /// </summary>
        public DataManager DataManager
        {
            get { return _data; }
        }

        async void ShowInfo(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Page70Info { _data = _data });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Starts a new polling thread every time the page appears. OnDisappearing only clears
            // the shared flag.
            startConnectionMonitoring();
        }
        protected override void OnDisappearing()
        {
            stopConnectionMonitoring();
            base.OnDisappearing();
        }

        /// <summary>
        /// Uploads pending entries, then reports isErrorOnLastRequest. That flag holds the result
        /// of the last request made by either worker, not only this upload.
        /// </summary>
        protected async virtual void Sync(object sender, EventArgs e)
        {
            // Do Sync
            if (!_data.isRunning)
            {
                await DisplayAlert("Basisdaten laden", "Bitte melden Sie sich zuerst an, um diese Funktion zu nutzen.", "OK");
                return;
            }

            // First, upload all reportparts
            await _data.Sync();

            // Check for errors in sync
            if (_data.isErrorOnLastRequest)
            { 
                
                await DisplayAlert("Fehler bei der Datenverbindung", _data.lastErrorMessage, "OK");
            }
            else
            {
                await DisplayAlert("Datenverbindung", "Die Daten wurden synchronisiert", "OK");
            }
        }

        /// <summary>
        /// Polls every 100 ms, awaiting each step so the UI thread stays free, until the master
        /// data worker sets isMasterdataInitialized or flags an error, for about 45 seconds at most.
        /// </summary>
        protected async virtual void SyncMaster(object sender, EventArgs e)
        {
            if (!_data.isRunning)
            {
                DisplayAlert("Basisdaten laden", "Bitte melden Sie sich zuerst an, um diese Funktion zu nutzen.", "OK");
                return;
            }

            // Reload master data
            _data.isErrorOnLastRequest = false;
            _data.Reload();
            // Reload has just cleared this flag. Only DownloadCompleted sets it again, after a
            // successful download that returned content; a failed download flags an error.
            int maxCount = 0;
            while (!_data.isMasterdataInitialized && !_data.isErrorOnLastRequest && maxCount <= 450)
            {
                await System.Threading.Tasks.Task.Delay(100);
                maxCount = maxCount + 1;
            }

            if (_data.isErrorOnLastRequest)
                DisplayAlert("Fehler bei der Datenverbindung", _data.lastErrorMessage, "OK");
            else
                DisplayAlert("Basisdaten laden", "Die Basisdaten wurden aktualisiert", "OK");

        }

        protected virtual Boolean CanMonitorConnection()
        {
            return true;
        }

        /// <summary>
        /// Pings once, posts the result to the UI thread, then waits about 30 seconds (300 × 100
        /// ms). The wait is checked every 100 ms, so a stop request takes effect within that step.
        /// </summary>
        protected async void threadConnectionStatus()
        {
            while (_threadConnectionStatusRunning)
            {
                Boolean iserror = false;
                String errormsg = "";

                Ping p = new Ping();
                Response res = await p.SendRequest();

                // Any response code other than "200" shows the page as disconnected, with the
                // server message attached.
                iserror = res.response_code != "200";
                errormsg = res.response_message;



                // Label properties may only be changed on the UI thread.
                Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    if (iserror) setConnectionState("Nicht verbunden ("+errormsg+")", Color.DarkRed);
                    else setConnectionState("Verbunden", Color.Green);           
                });

                int count = 0;
                while (count < 300 && _threadConnectionStatusRunning)
                {
                    count += 1;
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        protected void startConnectionMonitoring()
        {
            if (CanMonitorConnection())
            {
                // Set before the thread starts, so a stop issued before it runs is kept.
                _threadConnectionStatusRunning = true;
                _threadConnectionStatus = new System.Threading.Thread(threadConnectionStatus);
                _threadConnectionStatus.Start();
            }
        }

        protected void stopConnectionMonitoring()
        {
            _threadConnectionStatusRunning = false;
        }

        protected void setConnectionState(String text, Color col)
        {
            Label lb = GetConnectionStateLabel();
            if (lb != null)
            {
                lb.Text = text;
                lb.TextColor = col;
            }
        }

        /// <summary>
        /// Subclasses return their status label. The null default makes setConnectionState do
        /// nothing.
        /// </summary>
        protected virtual Label GetConnectionStateLabel()
        {
            return null;
        }


    }

}
