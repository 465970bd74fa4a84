/*
 * End-to-end tests that drive the app through a Session: typing into fields, tapping buttons,
 * picking rows, answering alerts and restarting. Each test then reads the current page, named
 * fields, the shown alert, the stored entries in the Pending, Sent and Error states, and the
 * request log and uploaded parts of the session's server. Each test builds its own Session in a
 * using declaration, so it is disposed when the test ends. Most tests reach their page through
 * Login, ChooseJob or OpenRecording, and Eventually waits for work that finishes in the
 * background.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PELRAZO.Models;
using PELRAZO.Storage;
using Xamarin.Forms;
using Xunit;

namespace PELRAZO.Tests
{
    /// <summary>One test for each job of the app, driven through the host as a person drives it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Polls the condition up to 100 times with 50 ms pauses, so it waits about five seconds at
        /// most, then asserts the condition one last time so a timeout fails the test.
        /// </summary>
        static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            // The condition is evaluated again here rather than taken from the loop, so one that
            // turns true on the final check still passes.
            Assert.True(condition());
        }

        /// <summary>A second master data class beside the app's own: the storage setup at each start
        /// must take both (they share the MasterData folder and file).</summary>
        public class SecondMasterData : Storage.Abstracts.AMasterData { }

        /// <summary>
        /// Checks what the login page restores at each start. The client code is kept even after a
        /// failed login, while username, hashed password and both checkboxes come back only after a
        /// login with saving chosen.
        /// </summary>
        [Fact]
        public void StartShowsLoginWithVersionPrefillsStoredDataAndMakesFolders()
        {
            using var s = new Session();
            Assert.IsType<Page01Login>(s.Page);
            Assert.Contains("Version 4.0.3534.1", s.Field<Label>("lblVersionInfo").Text);
            // A fresh session has nothing stored in any of the three recording states.
            foreach (var state in new[] { "Pending", "Sent", "Error" }) Assert.Empty(s.Stored(state));

            // The wrong password makes the login fail, and the yes command answers that alert
            // before the restart.
            s.Run("type txtClient DEMO", "type txtUsername pruefer1", "type txtPassword falsch", "tap Anmelden", "yes");
            s.Restart();
            Assert.Equal("DEMO", s.Field<Entry>("txtClient").Text);
            s.Login(multiPart: true, save: true);
            s.Restart();

            Assert.Equal("DEMO", s.Field<Entry>("txtClient").Text);
            Assert.Equal("pruefer1", s.Field<Entry>("txtUsername").Text);
            // The password field is refilled with the hash of the typed password, not with its
            // plain text.
            Assert.Equal(Utils.Conv.Hash("pruefen"), s.Field<Entry>("txtPassword").Text);
            Assert.Contains("[x] Anmeldedaten speichern", s.Screen);
            Assert.Contains("[x] Für Teileerfassung MultiPart-Modus verwenden", s.Screen);
        }

        /// <summary>
        /// A known client code fills the portal address from the session server's port, and an
        /// unknown code empties it. Each typed code makes one lookup request, so two lookups give
        /// two GET /portalurl lines.
        /// </summary>
        [Fact]
        public void ClientCodeLooksUpThePortalAddress()
        {
            using var s = new Session();
            s.Run("type txtClient DEMO");
            Assert.Equal($"http://127.0.0.1:{s.Server.Port}/receiver", s.Field<Entry>("txtPortalUrl").Text);
            s.Run("type txtClient XYZ");
            Assert.Equal("", s.Field<Entry>("txtPortalUrl").Text);
            Assert.Equal(2, s.Server.RequestLog.Count(l => l.Contains("GET /portalurl")));

            // With the server stopped, the lookup fails. The field is left empty and no unhandled
            // exception reaches the output.
            s.Server.Stop();
            s.Run("type txtClient DEMO");
            Assert.Equal("", s.Field<Entry>("txtPortalUrl").Text);
            Assert.DoesNotContain("Unbehandelte Ausnahme", s.Output.ToString());
        }

        /// <summary>
        /// The login checks run in this order: client, username, password, then the credentials.
        /// Each failed check shows an alert that is answered before the next field is filled.
        /// </summary>
        [Fact]
        public void LoginChecksFieldsAndPasswordThenStoresTokenAndMasterData()
        {
            using var s = new Session();
            s.Run("tap Anmelden");
            Assert.Equal("Fehler bei der Anmeldung: Sie haben keinen Kundenname angegeben.", s.Alert);
            s.Run("yes", "type txtClient DEMO", "tap Anmelden");
            Assert.Contains("keinen Benutzernamen", s.Alert);
            s.Run("yes", "type txtUsername pruefer1", "tap Anmelden");
            Assert.Contains("kein Kennwort", s.Alert);
            s.Run("yes", "type txtPassword falsch", "tap Anmelden");
            Assert.Contains("Benutzername oder Kennwort ist falsch.", s.Alert);
            s.Run("yes");
            Assert.IsType<Page01Login>(s.Page);

            s.Run("type txtPassword pruefen", "tap chkSaveLoginData", "tap Anmelden");

            Assert.IsType<Page02JobSelection>(s.Page);
            // After a successful login the token, username and multipart setting are in the
            // application properties. The multipart setting is stored as 0 because multipart mode
            // was not chosen.
            Assert.False(string.IsNullOrEmpty((string)s.Properties["token"]));
            Assert.Equal("pruefer1", s.Properties["username"]);
            Assert.Equal(0, s.Properties["usemultipartmode"]);
            // The downloaded master data is written to MasterData/MasterData.txt under the app
            // folder, and the three jobs of the test data are loaded.
            Assert.Contains("PA-2026-0142", File.ReadAllText(Path.Combine(s.AppFolder, "MasterData", "MasterData.txt")));
            Assert.Equal(3, s.Data.MasterData.JobList.Count);
        }

        /// <summary>
        /// Weiter with no job row selected is refused. Row 1 with shift index 1 and a typed check
        /// location fills the base data.
        /// </summary>
        [Fact]
        public void ChoosingAJobNeedsARowAndSetsTheBaseData()
        {
            using var s = new Session();
            s.Login();
            s.Run("tap Weiter");
            Assert.StartsWith("Kein Auftrag ausgewählt", s.Alert);
            s.Run("yes", "row JobGrid 1", "pick cmbShift 1", "type txtCheckLocation Tor 5", "tap Weiter");

            Assert.IsType<Page03PersonSelection>(s.Page);
            var b = s.Data.currentBaseData;
            // The tuple compares five base data values in one assertion. Row 1 is job 1002, shift
            // index 1 gives LATE, and with no label type picked the base data carries VDA4902.
            Assert.Equal((1002, "PA-2026-0157", Shift.Shifts.LATE, "Tor 5", "VDA4902"), (b.JobId, b.JobNumber, b.Shift.ShiftType, b.CheckLocation, b.Labeltype.LabeltypeCode));
            // The person selection page lists the staff available for the chosen job.
            Assert.Contains("Sabine Wolff", s.Screen);
        }

        /// <summary>
        /// Row 0's job lists its check instructions. Row 2's job has none, so the details page
        /// shows the notice instead.
        /// </summary>
        [Fact]
        public void JobDetailsListInstructionsOrTheNotice()
        {
            using var s = new Session();
            s.Login();
            s.Run("tap JobGrid/0/Details");
            Assert.IsType<Page80JobDetails>(s.Page);
            Assert.Contains("PA-100 | Sichtprüfung Oberfläche Türaußengriff", s.Screen);
            Assert.Contains("PA-101", s.Screen);
            Assert.DoesNotContain("keine Prüfanweisungen", s.Screen);

            s.Run("back", "tap JobGrid/2/Details");
            Assert.Contains("In diesem Auftrag sind keine Prüfanweisungen enthalten", s.Screen);
        }

        /// <summary>
        /// Covers the file browser for a check instruction: listing its files, downloading and
        /// opening one, reporting a failed download, and the empty notice for an instruction
        /// without files.
        /// </summary>
        [Fact]
        public void FileBrowserListsFilesDownloadsAndOpensOne()
        {
            using var s = new Session();
            s.Login();
            // The first instruction's description is set to null, so the info label is built
            // without it and must still end with the instruction code.
            s.Data.MasterData.JobList.Single(j => j.jobnumber == "PA-2026-0142").CheckInstructions[0].description = null;
            s.Run("tap JobGrid/0/Details", "tap GridCheckinstructions/0/Dateien");
            Assert.IsType<Page90FileBrowser>(s.Page);
            Assert.EndsWith("Prüfanweisung: PA-100", s.Field<Label>("LabelInfo").Text);
            Assert.Contains("Pruefanweisung_PA-100.txt", s.Screen);
            Assert.Contains("Grenzmuster_PA-100.txt", s.Screen);

            // Launcher.OpenAsync writes the opened path to the console, so the console is
            // redirected to capture it. The finally block restores it even when Run throws.
            var console = Console.Out;
            var opened = new StringWriter();
            Console.SetOut(opened);
            try { s.Run("row GridFiles 1"); }
            finally { Console.SetOut(console); }

            // The download is saved under Root with the name the browser lists. Its content must
            // equal the served file, whose name in the data folder puts the parts in another
            // order.
            string path = Path.Combine(s.Root, "Grenzmuster_PA-100.txt");
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "DEMO", "files", "PA-100_Grenzmuster.txt")), File.ReadAllText(path));
            Assert.Contains(path, opened.ToString());

            // The portal address is pointed at port 1 so the download fails with a transfer error
            // alert. It is restored afterwards so later steps reach the server again.
            string portal = (string)s.Properties["portalurl"];
            s.Properties["portalurl"] = "http://127.0.0.1:1/receiver";
            s.Run("row GridFiles 0");
            Assert.StartsWith("Fehler: Fehler bei der Datenübertragung", s.Alert);
            s.Run("yes");
            s.Properties["portalurl"] = portal;

            // The two back steps return to the job list. The first instruction of row 1's job has
            // no files.
            s.Run("back", "back", "tap JobGrid/1/Details", "tap GridCheckinstructions/0/Dateien");
            Assert.Contains("Für dieses Element sind keine Dateien vorhanden", s.Screen);
        }

        /// <summary>
        /// The label type index picks the setup page: 0 opens the VDA4902 page, 3 the PEM page and
        /// 4 the general page.
        /// </summary>
        [Theory]
        [InlineData(0, typeof(Page04PartRecordingSetup_VDA4902))]
        [InlineData(3, typeof(Page04PartRecordingSetup_PEM))]
        [InlineData(4, typeof(Page04PartRecordingSetup))]
        public void ChosenInspectorsAreKeptAndTheLabelTypesSetupPageOpens(int labeltype, Type setupPage)
        {
            using var s = new Session();
            s.Login();
            s.Run("row JobGrid 0", $"pick cmbLabeltype {labeltype}", "tap Weiter", "row PersonsGrid 1", "tap Weiter");
            Assert.IsType(setupPage, s.Page);
            // Assert.Single fails unless exactly one person is kept, so only the picked row 1 ends
            // up in the staff list.
            Assert.Equal("Jürgen Krause", Assert.Single(s.Data.currentBaseData.StaffList).staffname);
        }

        [Fact]
        public void ContainerSetupChecksThePartThenOpensRecording()
        {
            using var s = new Session();
            s.Login();
            s.ChooseJob(0, 2);
            // A part number the job does not know is refused, and the setup page stays open.
            s.Run("type txtContainerNumber K-1", "type cmbPart XX-1", "tap Weiter");
            Assert.StartsWith("Die Prüfteilnummer ist nicht korrekt", s.Alert);
            s.Run("yes");
            Assert.IsType<Page04PartRecordingSetup>(s.Page);

            // Picking instructions 0 and 1 puts two check instructions into the base data.
            s.Run("type cmbPart TG-4410-02", "type txtContainerCount 12", "type txtDeliveryNumber D-1", "pick cmbCheckInstructions 0,1", "tap Weiter");

            Assert.IsType<Page05PartRecording>(s.Page);
            var b = s.Data.currentBaseData;
            Assert.Equal(("K-1", 12, "TG-4410-02", "D-1"), (b.ContainerNumber, b.ContainerCount, b.PartNumberForCheck, b.DeliveryNumber));
            Assert.Equal(2, b.CheckInstructions.Count);
            // The recording page starts at zero of the container count typed on the setup page.
            Assert.Equal("0 von 12 geprüft", s.Field<Label>("lblContainerCount").Text);
        }

        [Fact]
        public void HandlingUnitScanCodesFillFieldsAndTheNumberNeedsTenCharacters()
        {
            using var s = new Session();
            s.Login();
            s.ChooseJob(0, 0);
            Assert.Contains("Logistikzentrum Bad Friedrichshall", s.Field<Label>("LabelCustomer").Text);
            Assert.Contains("Kunststofftechnik Brandauer GmbH", s.Field<Label>("LabelVendor").Text);

            // Each scan code's first letter chooses the field and the rest is its value. For
            // example ND-77 fills the delivery number with D-77, Q8 the container count with 8 and
            // PTG-4410-01 the part with TG-4410-01. The done command completes each scan.
            foreach (var code in new[] { "ND-77", "PTG-4410-01", "Q8", "V55", "S9", "BKLT-1", "HCH-1" })
                s.Run($"type txtScanFeld {code}", "done txtScanFeld");

            foreach (var (field, value) in new[] { ("txtDeliveryNumber", "D-77"), ("txtContainerCount", "8"), ("txtVendorNumber", "55"), ("txtPackNumber", "9"), ("txtPacktypeNumber", "KLT-1"), ("txtChargeNumber", "CH-1") })
                Assert.Equal(value, s.Field<Entry>(field).Text);
            Assert.Equal("TG-4410-01", s.Field<Syncfusion.XForms.ComboBox.SfComboBox>("cmbPart").Text);
            // Choosing the part through the scan also fills its description.
            Assert.Equal("Türaußengriff vorne links, lackiert", s.Field<Label>("lblPartDescription").Text);

            // Nine characters are refused as a handling unit number, while ten are accepted and
            // taken into the base data.
            s.Run("type txtContainerNumber 123456789", "tap Weiter");
            Assert.StartsWith("Due HU-Nummer ist nicht korrekt", s.Alert);
            s.Run("yes", "type txtContainerNumber 1234567890", "tap Weiter");
            Assert.IsType<Page05PartRecording>(s.Page);
            Assert.Equal(("1234567890", 8, "CH-1"), (s.Data.currentBaseData.ContainerNumber, s.Data.currentBaseData.ContainerCount, s.Data.currentBaseData.ChargeNumber));
        }

        /// <summary>
        /// On the recording page, machine, tool and acceptance are shown as locked fields with the
        /// values typed during setup, and no delivery number field is shown.
        /// </summary>
        [Fact]
        public void MachineRecordingShowsMachineToolAndAcceptance()
        {
            using var s = new Session();
            s.Login();
            s.ChooseJob(0, 3);
            s.Run("type cmbPart TG-4420-00", "type txtContainerCount 4", "type txtMachine M-12", "type txtTool WZ-3", "type txtAcceptanceBy Meier", "tap Weiter");

            Assert.IsType<Page05PartRecording>(s.Page);
            string screen = s.Screen;
            Assert.Contains("Feld txtMachine \"Maschine\" (gesperrt): M-12", screen);
            Assert.Contains("Feld txtTool \"Werkzeug\" (gesperrt): WZ-3", screen);
            Assert.Contains("Feld txtAcceptanceBy \"Abgenommen durch\" (gesperrt): Meier", screen);
            Assert.DoesNotContain("txtDeliveryNumber", screen);
        }

        /// <summary>
        /// In single part mode an i.O. needs a serial number and is stored in Pending at once. An
        /// n.i.O. is stored only after the error detail page is confirmed with an error chosen.
        /// </summary>
        [Fact]
        public void SinglePartsAreStoredAtOnceOrAfterTheErrorDetailPage()
        {
            using var s = new Session();
            s.OpenRecording();
            s.Run("tap i.O.");
            Assert.StartsWith("Seriennummer fehlt", s.Alert);
            s.Run("yes", "type txtSerialNumber S1", "tap i.O.");
            Assert.Single(s.Stored("Pending"));
            Assert.Contains("| S1 |", s.Screen);

            s.Run("type txtSerialNumber S2", "tap n.i.O. (gesperrt)");
            Assert.IsType<Page06PartRecordingErrorDetailSingle>(s.Page);
            s.Run("tap Bestätigen");
            Assert.StartsWith("Fehlermerkmal nicht ausgewählt", s.Alert);
            // Leaving the error detail page with back stores nothing, so Pending still holds only
            // S1.
            s.Run("yes", "back");
            Assert.Single(s.Stored("Pending"));
            s.Run("tap n.i.O. (gesperrt)", "pick ErrorDetails 0", "tap Bestätigen");
            Assert.IsType<Page05PartRecording>(s.Page);
            var s2 = s.StoredPart("Pending", "S2");
            // The stored S2 entry counts one failed piece, has status red and carries the
            // catalogue number of error 0.
            Assert.Equal(("1", "red", "F-01"), ((string)s2.Element("CountFailed"), (string)s2.Element("Status"), (string)s2.Element("ErrorDetailsList").Element("ErrorDetails").Element("cataloguenumber")));

            // A rework OK cancelled with Abbrechen stores nothing, so two of the five pieces are
            // counted as checked.
            s.Run("type txtSerialNumber S3", "tap nachg. i.O.", "tap Abbrechen");
            Assert.Equal(2, s.Stored("Pending").Length);
            Assert.Equal("2 von 5 geprüft", s.Field<Label>("lblContainerCount").Text);
        }

        /// <summary>
        /// In multipart mode the taps only count pieces, and Bestätigen stores one row. A row with
        /// not-OK pieces first goes through the error list page, where the error details must add
        /// up to the not-OK count.
        /// </summary>
        [Fact]
        public void CountsWithNotOkPiecesGoThroughTheErrorListPage()
        {
            using var s = new Session();
            s.OpenRecording(multiPart: true);
            s.Run("tap Bestätigen");
            Assert.StartsWith("Prüfdaten fehlen", s.Alert);
            s.Run("yes", "tap i.O.", "tap i.O.", "tap Bestätigen");
            Assert.Single(s.Stored("Pending"));

            // These three taps give one OK, one locked and one rework OK piece, so the row needs
            // error details.
            s.Run("tap i.O.", "tap n.i.O. (gesperrt)", "tap nachg. i.O.", "tap Bestätigen");
            Assert.IsType<Page05xPartRecordingErrorsDetails>(s.Page);
            s.Run("tap Fehlerdetails hinzufügen", "pick ErrorDetails 0", "tap nachg. (i.O.)", "tap Bestätigen");
            s.Run("tap Fehlerdetails hinzufügen", "pick ErrorDetails 1", "tap n.i.O. (gesperrt)", "tap Bestätigen");
            s.Run("tap Fehlerdetails hinzufügen", "pick ErrorDetails 2", "tap n.i.O. (gesperrt)", "tap Bestätigen");
            // Two of the three details are marked locked against one locked piece, so the sum
            // reads 2 of 1 with a red background.
            Assert.Equal("2 von 1", s.Field<Label>("LabelSumFailed").Text);
            Assert.Equal(Color.FromHex("#FF9999"), s.Field<Label>("LabelSumFailed").BackgroundColor);

            // Removing the third detail leaves 1 of 1, shown in green, and the row can be
            // confirmed.
            s.Run("tap listviewErrorDetails/2/X");
            Assert.Equal("1 von 1", s.Field<Label>("LabelSumFailed").Text);
            Assert.Equal(Color.FromHex("#99FF99"), s.Field<Label>("LabelSumFailed").BackgroundColor);
            s.Run("tap Bestätigen");

            Assert.IsType<Page05PartRecording>(s.Page);
            Assert.Equal(2, s.Stored("Pending").Length);
            Assert.Equal(2, s.Data.reportParts.ReportPartList.Single(r => r.CountChecked == 3).ErrorDetails.Count);
            // Summed over both rows: 2 + 3 = 5 checked and 2 + 1 = 3 OK. The second row's two
            // not-OK pieces count as 2 NOK, of which 1 is reworked and 1 locked.
            Assert.Contains("Summe: 5 geprüft, 3 OK, 2 NOK, 1 nachg., 1 gesperrt  -  Anzahl der Zeilen: 2", s.Screen);
        }

        /// <summary>
        /// The delivery number is compared while it is typed. LS-4712 gives no alert, while ls-4711
        /// in lower case with a trailing space brings up the notice.
        /// </summary>
        [Fact]
        public void TypingTheCheckUntilDeliveryNumberShowsTheNotice()
        {
            using var s = new Session();
            s.Login();
            s.ChooseJob(1, 0);
            s.Run("type txtContainerNumber 1234567890", "type cmbPart GB-M8-2231", "tap Weiter");
            Assert.IsType<Page05PartRecording>(s.Page);

            s.Run("type txtDeliveryNumber LS-4712");
            Assert.Null(s.Alert);
            s.Run("type txtDeliveryNumber ls-4711 ");
            Assert.StartsWith("Vorgegebene Lieferscheinnummer gefunden", s.Alert);
        }

        [Fact]
        public void LongPressShowsTheRowsValues()
        {
            using var s = new Session();
            s.OpenRecording();
            // Holding a row first shows an alert. Answering no opens the value detail page for
            // that row instead of deleting it.
            s.Run("type txtSerialNumber S1", "type txtDeliveryNumber D-5", "tap i.O.", "hold GridParts 0");
            s.Run("no");
            Assert.IsType<Page05RecordedPartValueDetail>(s.Page);
            Assert.Contains("S/N: S1", s.Screen);
            Assert.Contains("LS-Nr: D-5", s.Screen);
            s.Run("tap Schließen");
            Assert.IsType<Page05PartRecording>(s.Page);
            // Viewing the details leaves the stored entry in place.
            Assert.Single(s.Stored("Pending"));
        }

        /// <summary>
        /// Rows are listed newest first, so holding row 0 after S1, S2 and S3 targets S3. The
        /// deleted entry stays in Pending marked IsDeleted, and the next sync sends one delete for
        /// its guid and uploads only the other two.
        /// </summary>
        [Fact]
        public void DeletingARowRemovesJustItAndSendsTheDelete()
        {
            using var s = new Session();
            s.OpenRecording();
            foreach (var serial in new[] { "S1", "S2", "S3" }) s.Run($"type txtSerialNumber {serial}", "tap i.O.");
            s.Run("hold GridParts 0");
            Assert.StartsWith("Bitte bestätigen!", s.Alert);
            s.Run("yes", "tap Schließen");

            Assert.Contains("| S1 |", s.Screen);
            Assert.Contains("| S2 |", s.Screen);
            Assert.DoesNotContain("| S3 |", s.Screen);
            Assert.Equal("true", (string)s.StoredPart("Pending", "S3").Element("IsDeleted"));
            Assert.Equal("false", (string)s.StoredPart("Pending", "S2").Element("IsDeleted"));
            string deleted = (string)s.StoredPart("Pending", "S3").Element("Guid");

            s.Run("tap Synchronisieren", "yes");
            Assert.Single(s.Server.RequestLog, l => l.Contains(" delete "));
            Assert.Contains(s.Server.RequestLog, l => l.Contains("delete " + deleted));
            Assert.Equal(2, s.Server.ReportParts.Count);
            Assert.DoesNotContain(deleted, s.Server.ReportParts.Keys);

            // S2 was uploaded by the first sync, so deleting it now marks its Sent entry deleted
            // and sends a delete that removes it from the server. Row 0 is S2 here because S3 is
            // no longer listed.
            string uploaded = (string)s.StoredPart("Sent", "S2").Element("Guid");
            s.Run("hold GridParts 0", "yes", "tap Schließen", "tap Synchronisieren", "yes");
            Assert.DoesNotContain("| S2 |", s.Screen);
            Assert.Contains(s.Server.RequestLog, l => l.Contains("delete " + uploaded));
            Assert.Equal("true", (string)s.StoredPart("Sent", "S2").Element("IsDeleted"));
            Assert.Empty(s.Stored("Pending"));
            Assert.Single(s.Server.ReportParts);
            Assert.DoesNotContain(uploaded, s.Server.ReportParts.Keys);
        }

        /// <summary>
        /// An entry left in Pending before a restart is uploaded after the next login without a
        /// sync tap. Eventually waits for it to reach the server and leave Pending.
        /// </summary>
        [Fact]
        public void PendingEntriesAreUploadedInTheBackgroundAfterLogin()
        {
            using var s = new Session();
            s.OpenRecording();
            s.Run("type txtSerialNumber S1", "tap i.O.");
            string guid = (string)s.StoredPart("Pending", "S1").Element("Guid");
            s.Restart();

            s.Login();

            Eventually(() => s.Server.ReportParts.ContainsKey(guid) && s.Stored("Pending").Length == 0);
            Assert.Single(s.Stored("Sent"));
        }

        /// <summary>
        /// Sync before login is refused with an alert. After login it uploads the pending entry and
        /// moves it to Sent.
        /// </summary>
        [Fact]
        public void SyncNeedsLoginThenUploads()
        {
            using var s = new Session();
            s.Run("tap Synchronisieren");
            Assert.Contains("Bitte melden Sie sich zuerst an", s.Alert);
            s.Run("yes");
            s.OpenRecording();
            s.Run("type txtSerialNumber S1", "tap i.O.", "tap Synchronisieren");
            Assert.Equal("Datenverbindung: Die Daten wurden synchronisiert", s.Alert);
            Assert.Single(s.Server.ReportParts);
            Assert.Single(s.Stored("Sent"));
        }

        [Fact]
        public void ReloadingMasterDataNeedsLoginThenDownloadsAgain()
        {
            using var s = new Session();
            s.Run("tap Basisdaten laden");
            Assert.Contains("Bitte melden Sie sich zuerst an", s.Alert);
            s.Run("yes");
            s.Login();
            s.Run("tap Basisdaten laden");
            Assert.Equal("Basisdaten laden: Die Basisdaten wurden aktualisiert", s.Alert);
            // One master data request comes from the login and one from the reload.
            Assert.Equal(2, s.Server.RequestLog.Count(l => l.Contains("GET_DCMAPS_MASTERDATA")));
            Assert.Equal(3, s.Data.MasterData.JobList.Count);

            // The worker's hourly download replaces master data that is already loaded.
            var loaded = s.Data.MasterData;
            ((DataManager_MasterDataWorker)typeof(DataManager).GetField("masterdataWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Data)).Reload();
            Eventually(() => s.Server.RequestLog.Count(l => l.Contains("GET_DCMAPS_MASTERDATA")) == 3 && s.Data.MasterData != loaded);

            s.Run("yes");
            // With the server stopped, the reload fails with a transfer error alert.
            s.Server.Stop();
            s.Run("tap Basisdaten laden");
            Assert.StartsWith("Fehler bei der Datenverbindung: Fehler bei der Datenübertragung", s.Alert);
        }

        [Fact]
        public void InfoShowsProductVersionAndCopyright()
        {
            using var s = new Session();
            s.Run("tap Info");
            Assert.IsType<Page70Info>(s.Page);
            Assert.Equal(typeof(App).Assembly.GetName().Name, s.Field<Label>("lblProductName").Text);
            Assert.StartsWith("Version 4.0.3534.1", s.Field<Label>("lblVersionInfo").Text);
            Assert.StartsWith("Copyright ©2020-2025", s.Field<Label>("lblCopyright").Text);
            s.Run("tap Synchronisieren");
            Assert.Contains("Bitte melden Sie sich zuerst an", s.Alert);
            s.Run("yes", "back");
            Assert.IsType<Page01Login>(s.Page);
        }

        /// <summary>
        /// The status line is updated in the background, so both states are polled. It reads not
        /// connected before login, then connected in green after it.
        /// </summary>
        [Fact]
        public void StatusLineShowsTheConnectionState()
        {
            using var s = new Session();
            s.Run("tap Info");
            Eventually(() => s.Field<Label>("lblConnectionStatus").Text.StartsWith("Nicht verbunden ("));
            s.Run("back");
            s.Login();
            Eventually(() => s.Field<Label>("lblConnectionStatus").Text == "Verbunden");
            Assert.Equal(Color.Green, s.Field<Label>("lblConnectionStatus").TextColor);
        }

        /// <summary>
        /// Walks back from the recording page to the login page. The recording, person selection
        /// and job selection pages each ask before leaving, and the setup page does not; logging
        /// out stops the data manager.
        /// </summary>
        [Fact]
        public void BackButtonFollowsEachPagesOwnHandling()
        {
            using var s = new Session();
            s.OpenRecording();
            s.Run("back");
            Assert.StartsWith("Aktuelle Erfassung beenden", s.Alert);
            s.Run("no");
            Assert.IsType<Page05PartRecording>(s.Page);
            s.Run("back", "yes");
            Assert.IsType<Page04PartRecordingSetup>(s.Page);
            s.Run("back");
            Assert.Null(s.Alert);
            Assert.IsType<Page03PersonSelection>(s.Page);
            s.Run("back");
            Assert.StartsWith("Erfassung dieses Auftrags beenden", s.Alert);
            s.Run("yes");
            Assert.IsType<Page02JobSelection>(s.Page);
            s.Run("back");
            Assert.StartsWith("Abmelden", s.Alert);
            s.Run("yes");
            Assert.IsType<Page01Login>(s.Page);
            Assert.False(s.Data.isRunning);
        }

        [Fact]
        public void EntriesAreListedOnceAfterRestartAndNewLogin()
        {
            using var s = new Session();
            s.OpenRecording();
            // S1 is synced to Sent and S2 stays Pending, so after the restart the list must show
            // each of them once, newest first.
            s.Run("type txtSerialNumber S1", "tap i.O.", "tap Synchronisieren", "yes", "type txtSerialNumber S2", "tap i.O.");
            s.Restart();
            s.OpenRecording();
            Assert.Equal(new[] { "S2", "S1" }, Serials(s));

            // These steps leave each page back to the login page with its confirmations. The login
            // is then repeated and a different container is opened, and the list must still hold
            // the same two entries without doubling them.
            s.Run("back", "yes", "back", "back", "yes", "back", "yes");
            s.Run("tap Anmelden");
            s.ChooseJob(0, 2);
            s.Run("type txtContainerNumber C-1", "type cmbPart TG-4410-01", "tap Weiter");
            Assert.Equal(new[] { "S2", "S1" }, Serials(s));
        }

        /// <summary>
        /// Reads the grid rows as ReportPart in their shown order and returns their serial numbers.
        /// </summary>
        static string[] Serials(Session s) =>
            s.Field<Syncfusion.SfDataGrid.XForms.SfDataGrid>("GridParts").Rows.Cast<ReportPart>().Select(r => r.SerialNumber).ToArray();
    }
}
