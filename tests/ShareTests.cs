// Sharing the position by SMS and as a note, through the device's programs tmail.exe and
// notes.exe (the stand-ins that stubs/device.sh puts in /windows).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Dbasic.Tests {
    /// <summary>
    /// Tests sharing the position by SMS and as a note, checking the command lines logged by
    /// tmail.exe and notes.exe and the note file written to /My Documents. The constructor deletes
    /// both logs so each test sees only its own calls, and each test connects the program before
    /// pressing a button.
    /// </summary>
    public class ShareTests {
        private const string Notes = "/My Documents";
        public ShareTests() {
            File.Delete("/windows/tmail.exe.log");
            File.Delete("/windows/notes.exe.log");
        }

        [Fact]
        public void SmsAsksAndOnYesStartsTmailWithTheMessage() {
            // Link Type Lat,Long limits the SMS body to the coordinates line.
            File.WriteAllText(App.SettingsFile, "COM=4\r\nBaud=4800\r\nLink Type=Lat,Long\r\n");
            using (App app = new App()) {
                app.ConnectWithFix();
                IAsyncResult click = app.Click("__main_ibtnsms");
                Assert.Equal("Send SMS ?", app.Answer(DialogResult.No));
                app.Wait(click);
                app.Click("__main_ibtnsms");
                app.Answer(DialogResult.Yes);
                // With no recipient in the settings, -to is passed as an empty quoted string.
                Assert.Equal("-service \"SMS\" -to \"\" -body \"My GPS Location: \r\n48.117300,11.516666\"\n", App.Log("/windows/tmail.exe.log"));
            }
        }

        [Fact]
        public void NoteIsWrittenToMyDocumentsAndOpenedInNotes() {
            File.WriteAllText(App.SettingsFile, "COM=4\r\nBaud=4800\r\nLink Type=Google link\r\nDate Format=dd/mm/yyyy\r\nTime Format=HH:mm:ss\r\n");
            // Listing the folder first lets the new note be picked out as the one file not there
            // before.
            string[] before = Directory.GetFiles(Notes);
            using (App app = new App()) {
                app.ConnectWithFix();
                app.Click("__main_ibtnnotes");
                Assert.Equal("Create Note ?", app.Answer(DialogResult.Yes));
                string opened = App.Log("/windows/notes.exe.log");
                string note = Directory.GetFiles(Notes).Except(before).Single();
                Assert.Equal("\\My Documents\\" + Path.GetFileName(note) + "\n", opened);
                // The file name carries the write time, parsed back with its literal prefix and
                // .pwi suffix.
                DateTime written = DateTime.ParseExact(Path.GetFileName(note), "'GPSLocation_'yyyy-MM-dd_HH-mm-ss'.pwi'", CultureInfo.InvariantCulture);
                string[] lines = File.ReadAllLines(note);
                // The Date line may be one second later than the name's time, so either is
                // accepted.
                Assert.Contains(lines[0], new[] { written, written.AddSeconds(1) }.Select(time => "Date: " + time.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)));
                // In the note the Google link keeps a plain comma between the coordinates.
                Assert.Equal(new[] { "", "Google Maps: ", "http://maps.google.com/maps?f=q&t=m&q=48.117300,11.516666" }, lines.Skip(1));
            }
        }

        [Fact]
        public void ANoteThatCannotBeWrittenIsReported() {
            File.Delete(App.SettingsFile);
            using (App app = new App()) {
                app.ConnectWithFix();
                // Moving the folder away makes writing the note fail; it is moved back in finally,
                // and notes.exe must not have been started.
                Directory.Move(Notes, Notes + ".away");
                try {
                    app.Click("__main_ibtnnotes");
                    app.Answer(DialogResult.Yes);
                    Assert.Equal("Could not create Note.", app.Answer());
                } finally {
                    Directory.Move(Notes + ".away", Notes);
                }
                Assert.False(File.Exists("/windows/notes.exe.log"));
            }
        }

        [Fact]
        public void WithoutSatellitesSmsAndNoteDoNothing() {
            File.Delete(App.SettingsFile);
            using (App app = new App()) {
                // This sentence reports 00 satellites, so both clicks finish without any prompt to
                // answer and neither program is run.
                app.ConnectWithFix("$GPGGA,123519,4807.038,N,01131.000,E,1,00,0.9,545.4,M,46.9,M,,*4F");
                app.Wait(app.Click("__main_ibtnsms"));
                app.Wait(app.Click("__main_ibtnnotes"));
                Assert.False(File.Exists("/windows/tmail.exe.log") || File.Exists("/windows/notes.exe.log"));
            }
        }
    }
}
