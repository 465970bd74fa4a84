/*
 * Unit and session tests for the rules the app's jobs rest on: how counts are derived, how a
 * ReportPart is flattened for transfer, how entries move between the Pending, Sent and Error
 * states, and how report parts are filtered for a container. Further tests cover password hashing,
 * scan code handling, request error mapping, Crypto, and the error detail sum colours. Most tests
 * drive a Session; the transfer, filter and Crypto tests call the model classes directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PELRAZO.Models;
using PELRAZO.Network.Requests;
using PELRAZO.Storage;
using Xamarin.Forms;
using Xunit;

namespace PELRAZO.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ConfirmCommitDerivesTheCountsFromTheFourCounters()
        {
            using var s = new Session();
            s.OpenRecording(multiPart: true);
            // With 3 OK, 2 NOK, 1 rework OK and 4 rework NOK, the error list waits for 2 details,
            // the plain NOK count. The second Bestätigen confirms without adding any.
            s.Run("type txtOKCount 3", "type txtNOKCount 2", "type txtReworkOKCount 1", "type txtReworkNOKCount 4", "tap Bestätigen");
            Assert.Equal("0 von 2", s.Field<Label>("LabelSumFailed").Text);
            s.Run("tap Bestätigen");

            var rp = Assert.Single(s.Data.reportParts.ReportPartList);
            // Derived counts: checked 3+2+1+4 = 10, not OK 2+1+4 = 7, reworked 1+4 = 5, and failed
            // 2+4 = 6, the plain NOK pieces plus the rework NOK ones. The status is red.
            Assert.Equal((10, 3, 7, 5, 1, 4, 6, "red"),
                (rp.CountChecked, rp.CountOK, rp.CountNotOK, rp.CountReworked, rp.CountReworkedOK, rp.CountReworkedNOK, rp.CountFailed, rp.Status));
        }

        [Fact]
        public void TransferReportPartIsTheFlatFormOfAReportPart()
        {
            var rp = new ReportPart
            {
                Guid = "g-1",
                Part = new Part("p-1", "TG-1", "HF-1", "Griff"),
                ProductionNumber = "P7",
                RecordTime = new DateTime(2021, 3, 5, 9, 5, 7),
                CountChecked = 2, CountNotOK = 1, CountFailed = 1,
                BaseData = new BaseData
                {
                    JobId = 1001, Date = new DateTime(2021, 3, 5), Shift = new Shift(Shift.Shifts.NIGHT), CheckLocation = "Tor 5",
                    CheckInstructions = new List<CheckInstruction> { new CheckInstruction { guid = "ci-1" } },
                    StaffList = new ObservableCollection<Staff> { new Staff { id = "1017", staffname = "Anna Becker" } },
                },
            };
            rp.ErrorDetails.Add(new ErrorDetail("F-01", "Kratzer") { countdirectfailed = 1 });

            // The transfer form copies the job id as text and the part's first constructor value
            // as partguid. Shift and staff are reduced to the shift name and the staff ids.
            var t = new TransferReportPart(rp);

            Assert.Equal(("g-1", "p-1", "1001", "2021-3-5", "NIGHT", "Tor 5"), (t.guid, t.partguid, t.jobid, t.reportdate, t.reportshift, t.checklocation));
            // Date and time parts are written without leading zeros, so single-digit month, day,
            // hour, minute and second stay one digit.
            Assert.Equal("2021-3-5 9:5:7", t.recordtime);
            Assert.Equal(new[] { "ci-1" }, t.CheckInstructions);
            Assert.Equal(new[] { "1017" }, t.stafflist);
            // The production number is copied into both productionnumber and prodductionnumber,
            // and the deleted flag is sent as the text false.
            Assert.Equal(("P7", "P7", "false"), (t.productionnumber, t.prodductionnumber, t.isdeleted));
            Assert.Equal((2, 1, 1), (t.countchecked, t.countnotok, t.countfailed));
            Assert.Equal("F-01", Assert.Single(t.ErrorDetails).cataloguenumber);
        }

        [Fact]
        public async Task UploadMovesSentEntriesKeepsFailedOnesPendingAndFailedDeletesGoToError()
        {
            using var s = new Session();
            s.OpenRecording();
            // S1 stays a live pending entry. S2, the newest and so row 0, is deleted before any
            // upload.
            s.Run("type txtSerialNumber S1", "tap i.O.", "type txtSerialNumber S2", "tap i.O.", "hold GridParts 0", "yes", "tap Schließen");
            string token = (string)s.Properties["token"];
            s.Properties["token"] = "abgelaufen";

            // With a refused token the upload fails. The live entry stays in Pending, and the
            // deleted one goes to Error; nothing reaches Sent.
            s.Run("tap Synchronisieren");
            Assert.Equal("Fehler bei der Datenverbindung: Ungültiges oder abgelaufenes Token. Bitte melden Sie sich erneut an.", s.Alert);
            s.Run("yes");
            Assert.Equal("false", (string)s.StoredPart("Pending", "S1").Element("IsDeleted"));
            Assert.Equal("true", (string)s.StoredPart("Error", "S2").Element("IsDeleted"));
            Assert.Empty(s.Stored("Sent"));

            s.Properties["token"] = token;
            // With the token restored, S1 is uploaded and moved to Sent. S2 was only sent as a
            // failed delete, so the server holds one part.
            s.Run("tap Synchronisieren");
            Assert.Equal("Datenverbindung: Die Daten wurden synchronisiert", s.Alert);
            Assert.Empty(s.Stored("Pending"));
            s.StoredPart("Sent", "S1");
            Assert.Single(s.Server.ReportParts);

            // A second pass that moves the same entry finds it in the target folder already.
            var sent = s.Data.reportParts.ReportPartList[0];
            // Moving an entry that already sits in Sent leaves it there and does not fail.
            await StoreManager.MoveRequestTo(sent, DataManager.RecordingFileTypes.Sent);
            s.StoredPart("Sent", "S1");

            // Moving by file name finds the type's state folder; a write that fails says so.
            Assert.True(await StoreManager.MoveRequestsTo(new List<string> { sent.GetFileName() }, DataManager.RecordingFileTypes.Error, sent));
            string moved = Path.Combine(s.AppFolder, "RecordingData", "ReportPart", "Error", sent.GetFileName());
            s.StoredPart("Error", "S1");
            // A directory now stands where the entry's file was, so StoreObject's write fails and
            // it returns false.
            File.Delete(moved);
            Directory.CreateDirectory(moved);
            Assert.False(await StoreManager.StoreObject(sent));
        }

        [Fact]
        public void ReportPartsForAContainerMatchJobContainerDateShiftAndPartAndSkipDeletedOnes()
        {
            var day = new DateTime(2026, 12, 14);
            var part = new Part("p-1", "TG-1", "", "");
            ReportPart Row(string serial, int job = 1, string container = "", DateTime? date = null, Shift.Shifts shift = Shift.Shifts.EARLY, bool deleted = false, Part p = null) =>
                new ReportPart
                {
                    SerialNumber = serial, ContainerNumber = container, IsDeleted = deleted, Part = p ?? part,
                    BaseData = new BaseData { JobId = job, Date = date ?? day, Shift = new Shift(shift) },
                };
            var data = new DataManager { currentJob = new Job { jobid = 1 } };
            // Eight rows, each differing from the matching one in a single field, show which
            // fields the container filter compares.
            foreach (var rp in new[] { Row("match"), Row("null container", container: null), Row("other job", job: 2), Row("other container", container: "C-2"),
                                       Row("other day", date: day.AddDays(1)), Row("other shift", shift: Shift.Shifts.LATE), Row("deleted", deleted: true),
                                       Row("other part", p: new Part("p-2", "TG-2", "", "")) })
                data.reportParts.ReportPartList.Add(rp);

            string[] Serials(ReportPart[] rows) => Array.ConvertAll(rows, r => r.SerialNumber);
            // With no part given, the part is not compared, so the other-part row is kept. A null
            // container argument matches both the empty and the null container, and the other job,
            // container, day and shift rows are dropped along with the deleted one.
            Assert.Equal(new[] { "match", "null container", "other part" }, Serials(new List<ReportPart>(data.GetReportPartsForContainer(null, day, new Shift(Shift.Shifts.EARLY)).ReportPartList).ToArray()));
            // With a part given, only rows for that part remain. An empty container argument
            // matches the same two rows as null does.
            Assert.Equal(new[] { "match", "null container" }, Serials(new List<ReportPart>(data.GetReportPartsForContainer("", day, new Shift(Shift.Shifts.EARLY), part).ReportPartList).ToArray()));
        }

        [Fact]
        public void LoginHashesTheTypedPasswordSendsAStoredHashAsItIsAndClearsUncheckedLoginData()
        {
            // The expected value is the hash of the demo password as Utils.Conv.Hash returns it,
            // and the saved login stores that hash.
            Assert.Equal("807f6448b91688b90c4fda8e91d3cb1f28a5d44c", Utils.Conv.Hash("pruefen"));
            using var s = new Session();
            s.Login(save: true);
            Assert.Equal(Utils.Conv.Hash("pruefen"), s.Properties["password"]);
            s.Restart();
            // After the restart the field holds the stored hash and the login succeeds, so a
            // stored hash is sent unchanged. Unticking the checkbox removes username, password and
            // the save flag from the properties.
            s.Run("tap chkSaveLoginData", "tap Anmelden");
            Assert.IsType<Page02JobSelection>(s.Page);
            foreach (var key in new[] { "username", "password", "savelogindata" }) Assert.False(s.Properties.ContainsKey(key));
            s.Restart();
            // Only the client code is kept for the next start; the username field comes back
            // empty.
            Assert.Equal(("DEMO", null), (s.Field<Entry>("txtClient").Text, s.Field<Entry>("txtUsername").Text));
        }

        [Fact]
        public void HandlingUnitSetupIgnoresUnknownScanCodesNeedsTheNumberAndTakesAnyPartWhenMixed()
        {
            using var s = new Session();
            s.Login();
            s.ChooseJob(0, 1);
            // A scan code with an unknown first letter fills no field and also clears the scan
            // field.
            s.Run("type txtScanFeld X999", "done txtScanFeld");
            foreach (var field in new[] { "txtScanFeld", "txtDeliveryNumber", "txtContainerCount", "txtVendorNumber", "txtPackNumber", "txtPacktypeNumber", "txtChargeNumber" })
                Assert.True(string.IsNullOrEmpty(s.Field<Entry>(field).Text));
            // On this job a part number that is not in its list is not refused. Only the missing
            // handling unit number blocks the step, and the part shows up as the reference number
            // on the recording page.
            s.Run("type cmbPart FREMD-1", "tap Weiter");
            Assert.StartsWith("Due HU-Nummer ist nicht korrekt", s.Alert);
            s.Run("yes", "type txtContainerNumber 1234567890", "tap Weiter");
            Assert.IsType<Page05PartRecording>(s.Page);
            Assert.Equal("FREMD-1", s.Field<Entry>("txtRefNumber").Text);
        }

        [Fact]
        public async Task RequestPassesOnServerErrorsAndReportsABodyThatIsNoResponse()
        {
            using var s = new Session();
            s.Login();
            s.Properties["token"] = "abgelaufen";
            // A server refusal passes its code and message through unchanged.
            var refused = await new Ping().SendRequest();
            Assert.Equal(("401", "Ungültiges oder abgelaufenes Token. Bitte melden Sie sich erneut an."), (refused.response_code, refused.response_message));

            // The lookup address answers with a body that is not a request response. The request
            // maps that to code 599 with an invalid answer message.
            s.Properties["portalurl"] = s.LookupUrl;
            var garbled = await new Ping().SendRequest();
            Assert.Equal("599", garbled.response_code);
            Assert.Contains("Der Server hat eine ungültige Antwort gesendet", garbled.response_message);
        }

        [Fact]
        public void CryptoRoundTripsAndRefusesAWrongPassword()
        {
            // The round trip keeps umlauts. An empty string encrypts to an empty string, and a
            // wrong password throws a CryptographicException or a type derived from it.
            string secret = Crypto.Encrypt("<ReportPart>Prüfteil ä</ReportPart>", "Test");
            Assert.NotEqual("<ReportPart>Prüfteil ä</ReportPart>", secret);
            Assert.Equal("<ReportPart>Prüfteil ä</ReportPart>", Crypto.Decrypt(secret, "Test"));
            Assert.Equal("", Crypto.Encrypt("", "Test"));
            Assert.ThrowsAny<CryptographicException>(() => Crypto.Decrypt(secret, "Falsch"));
        }

        [Fact]
        public void ErrorDetailSumsAreYellowBelowGreenAtAndRedAboveTheirCount()
        {
            using var s = new Session();
            s.OpenRecording(multiPart: true);
            // One rework OK piece makes the row need details, and the add button opens the single
            // error detail page.
            s.Run("type txtReworkOKCount 1", "type txtOKCount 1", "tap Bestätigen", "tap Fehlerdetails hinzufügen");
            Assert.IsType<Page06PartRecordingErrorDetailSingle>(s.Page);
            var sum = s.Field<Label>("LabelSumReworkOK");
            // Each rework OK tap adds one to the sum. Below the piece count it is yellow, at the
            // count green, and above it red.
            Assert.Equal(("0 von 1", Color.FromHex("#FFFF99")), (sum.Text, sum.BackgroundColor));
            s.Run("tap nachg. (i.O.)");
            Assert.Equal(("1 von 1", Color.FromHex("#99FF99")), (sum.Text, sum.BackgroundColor));
            s.Run("tap nachg. (i.O.)");
            Assert.Equal(("2 von 1", Color.FromHex("#FF9999")), (sum.Text, sum.BackgroundColor));
        }
    }
}
