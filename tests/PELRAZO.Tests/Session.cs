using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AppHost;
using PELRAZO.Storage;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELRAZO.Tests
{
    /// <summary>
    /// One run of the app as the host starts it, against the portal server stand-in on a free
    /// loopback port, with its own local data folder.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "pelrazo-" + Guid.NewGuid().ToString("N"));
        public readonly PortalServer.Server Server;
        public readonly StringWriter Output = new StringWriter();
        public Host Host { get; private set; }

        public Session()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Server = new PortalServer.Server(Path.Combine(AppContext.BaseDirectory, "data"), Path.Combine(Root, "received"), null);
            Server.Start(0);
            StartApp();
        }

        public string LookupUrl => $"http://127.0.0.1:{Server.Port}/portalurl";

        /// <summary>A new start of the app on the same device: the app's static state goes, as with a new process.</summary>
        public void StartApp()
        {
            foreach (var name in new[] { "folderlist", "filelist" })
                ((System.Collections.IDictionary)typeof(StoreManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            typeof(DataManager).GetField("_masterdata", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Host = new Host(Output, LookupUrl);
        }

        public void StopApp()
        {
            if (Data?.isRunning == true) Data.Stop();
            Host.Dispose();
        }

        public void Restart()
        {
            StopApp();
            StartApp();
        }

        public void Dispose()
        {
            StopApp();
            Server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        public void Run(params string[] lines)
        {
            foreach (var line in lines) Host.Run(line);
        }

        public string Screen => Host.Show();
        public Page Page => Host.CurrentPage;
        public DataManager Data => ((PageBase)((NavigationPage)Host.App.MainPage).RootPage).DataManager;
        public IDictionary<string, object> Properties => Host.App.Properties;

        /// <summary>The open alert on top, as "title: message", or null.</summary>
        public string Alert => Host.OpenAlerts.Select(a => a.Title + ": " + a.Message).LastOrDefault();

        /// <summary>A field of the current page (x:Name fields are private).</summary>
        public T Field<T>(string name) => (T)Page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Page);

        /// <summary>The one folder the app made for its data under the local data folder.</summary>
        public string AppFolder => Directory.GetDirectories(Root).Single(d => Directory.Exists(Path.Combine(d, "RecordingData")));

        public string[] Stored(string state) => Directory.GetFiles(Path.Combine(AppFolder, "RecordingData", "ReportPart", state));

        public XElement StoredPart(string state, string serial) =>
            Stored(state).Select(f => XElement.Parse(File.ReadAllText(f))).Single(x => (string)x.Element("SerialNumber") == serial);

        public void Login(bool multiPart = false, bool save = false)
        {
            Run("type txtClient DEMO", "type txtUsername pruefer1", "type txtPassword pruefen");
            if (multiPart) Run("tap chkUseMultiPartMode");
            if (save) Run("tap chkSaveLoginData");
            Run("tap Anmelden");
            Assert.Equal("Auftragsauswahl", Page.Title);
        }

        /// <summary>Job row, label type (combo index) and the first inspector, up to the setup page.</summary>
        public void ChooseJob(int row, int labeltype)
        {
            Run($"row JobGrid {row}", $"pick cmbLabeltype {labeltype}", "tap Weiter", "row PersonsGrid 0", "tap Weiter");
        }

        /// <summary>Login, job 1001, KLT container C-1 with part TG-4410-01 and fill quantity 5: the recording page.</summary>
        public void OpenRecording(bool multiPart = false, string container = "C-1")
        {
            Login(multiPart);
            ChooseJob(0, 2);
            Run($"type txtContainerNumber {container}", "type cmbPart TG-4410-01", "type txtContainerCount 5", "tap Weiter");
            Assert.Equal("Prüfteil-Datenerfassung", Page.Title);
        }
    }
}
