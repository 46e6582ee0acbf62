// Connecting to the GPS receiver, the position it sends, and what depends on a fix.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Dbasic.Tests {
    /// <summary>
    /// Each test gets a new instance under xUnit, so deleting the settings file here starts every
    /// test from the program's default settings.
    /// </summary>
    public class GpsTests {
        public GpsTests() {
            File.Delete(App.SettingsFile);
        }

        [Fact]
        public void ConnectShowsEachPositionAndDisconnectResetsTheScreen() {
            using (App app = new App()) {
                // The fix is 4807.038,N and 01131.000,E, read as 48 + 7.038/60 = 48.1173 and 11 +
                // 31/60.
                app.ConnectWithFix();
                Assert.True(app.Shows("__main_imggpson"));
                Assert.False(app.Shows("__main_imggpsoff"));
                Assert.Equal("Disconnect", app.Text("__main_ibtnconnect"));
                Assert.Equal("11.516666 E", app.Text("__main_lbllongitudev"));
                Assert.Equal("08", app.Text("__main_lblsatellitesv"));
                Assert.Contains("Backlight: on", app.Output.ToString());

                // A second click on the same button disconnects.
                app.Wait(app.Click("__main_ibtnconnect"));
                // Disconnecting puts back the button text and the zero position and satellite
                // count that the screen starts with.
                Assert.Equal("Connect 0.000000 N 0.000000 E 0", string.Join(" ", new[] { "ibtnconnect", "lbllatitudev", "lbllongitudev", "lblsatellitesv" }.Select(name => app.Text("__main_" + name))));
                Assert.True(app.Shows("__main_imggpsoff"));
                Assert.False(app.Shows("__main_imggpson"));
                // Once disconnected, the timer is expected to be stopped, so the port is no longer
                // read.
                Assert.False(app.On(() => ((System.Windows.Forms.Timer)app.Program.htControls["__main_timer1"]).Enabled));
                // Checked with EndsWith, so that the backlight is put back to normal after
                // anything else that disconnecting writes to the output.
                Assert.EndsWith("Backlight: normal" + Environment.NewLine, app.Output.ToString());
            }
        }

        [Fact]
        public void OnlySentencesWithARightChecksumAndAFixChangeThePosition() {
            // Backlight=Dim is why no "Backlight: on" is expected below.
            File.WriteAllText(App.SettingsFile, "COM=4\r\nBaud=4800\r\nBacklight=Dim\r\n");
            using (App app = new App()) {
                // Only the first sentence should count. The second has the fix's body with a
                // checksum other than 47, the third has fix quality 0, and the fourth is an RMC
                // with status V. The first gives 33 + 52.1292/60 = 33.86882 S and 151 + 12.612/60
                // = 151.2102 W, both negative.
                app.Receiver("$GPRMC,225446,A,3352.1292,S,15112.6120,W,000.5,054.7,191194,020.3,E*71",
                    "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*48",
                    "$GPGGA,123519,4807.038,N,01131.000,E,0,00,,,M,,M,,*52",
                    "$GPRMC,225446,V,4807.038,N,01131.000,E,000.5,054.7,191194,020.3,E*67");
                Thread.Sleep(4500);
                app.Wait(app.Click("__main_ibtnconnect"));
                App.Until(() => app.Text("__main_lbllatitudev") != "0.000000 N" ? "decoded" : null);
                // Gives the later sentences time to be read, so that a wrongly accepted one would
                // have moved the position before the asserts.
                Thread.Sleep(1500);
                Assert.Equal("-33.868820 S", app.Text("__main_lbllatitudev"));
                Assert.Equal("-151.210200 W", app.Text("__main_lbllongitudev"));
                // RMC sets no satellite count, so the label keeps its starting "0".
                Assert.Equal("0", app.Text("__main_lblsatellitesv"));
                Assert.DoesNotContain("Backlight: on", app.Output.ToString());
            }
        }

        [Fact]
        public void APortThatIsNotThereLeavesTheFormDisconnected() {
            // The stub's Open throws when the device file named by COM4 is not there.
            Environment.SetEnvironmentVariable("COM4", "/nonexistent/port");
            using (App app = new App()) {
                // Click returns at once, so Answer can find the message box while the sub still
                // waits in it; Wait comes after the box is answered.
                IAsyncResult click = app.Click("__main_ibtnconnect");
                Assert.Equal("Could not Connect to Serial Port 4.", app.Answer());
                app.Wait(click);
                Assert.Equal("Connect", app.Text("__main_ibtnconnect"));
                Assert.True(app.Shows("__main_imggpsoff"));
            }
        }

        [Fact]
        public void APortTextThatIsNoNumberWarnsAndKeepsTheProgramOpen() {
            // An empty COM value leaves the port number in the message empty.
            File.WriteAllText(App.SettingsFile, "COM=\r\n");
            using (App app = new App()) {
                IAsyncResult click = app.Click("__main_ibtnconnect");
                Assert.Equal("Could not Connect to Serial Port .", app.Answer());
                app.Wait(click);
                Assert.Equal("Connect", app.Text("__main_ibtnconnect"));
            }
        }

        [Fact]
        public void ClipboardCopiesTheMessageOnlyAfterAFix() {
            using (App app = new App()) {
                // The two RMC sentences with status V come before the fix, so the first clipboard
                // click runs before any position is decoded.
                app.Receiver("$GPRMC,225446,V,4807.038,N,01131.000,E,000.5,054.7,191194,020.3,E*67", "$GPRMC,225446,V,4807.038,N,01131.000,E,000.5,054.7,191194,020.3,E*67", App.Fix);
                app.Wait(app.Click("__main_ibtnconnect"));
                app.On(() => { Clipboard.SetText("before"); return 0; });
                app.Wait(app.Click("__main_ibtnclipboard"));
                // Without a fix the clipboard keeps what was put there before.
                Assert.Equal("before", app.On(() => Clipboard.GetText()));
                App.Until(() => app.Text("__main_lbllatitudev") == "48.117300 N" ? "fix" : null);
                IAsyncResult click = app.Click("__main_ibtnclipboard");
                Assert.Equal("Data copied to clipboard", app.Answer());
                app.Wait(click);
                Assert.Equal("My GPS Location: \r\n48.117300,11.516666\r\n\r\nGoogle Maps: \r\nhttp://maps.google.com/maps?f=q&t=m&q=48.117300,11.516666", app.On(() => Clipboard.GetText()));
            }
        }

        [Fact]
        public void ExitWhileConnectedSaysSoAndDisconnectsFirst() {
            using (App app = new App()) {
                app.ConnectWithFix();
                // Not waited on, since the sub stays inside the question's message box until
                // Answer presses Yes.
                app.Click("__main_mnuexit");
                Assert.Equal("GPS is Connected.\r\nExit Application ?", app.Answer(DialogResult.Yes));
                // The program's thread ending shows that the program closed.
                Assert.True(app.Ended());
                Assert.EndsWith("Backlight: normal" + Environment.NewLine, app.Output.ToString());
            }
        }
    }
}
