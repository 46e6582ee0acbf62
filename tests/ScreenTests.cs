// The program's own screens: start, the settings file and screen, About, Exit and the error
// dialog.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Dbasic.Tests {
    /// <summary>
    /// Checks the main screen, the settings file and pages, About, Exit and the error prompt by
    /// starting the program on the real settings file. Tests that need defaults delete
    /// App.SettingsFile first; About, Exit and the error test run on whatever file an earlier test
    /// left. Control state is read through app.On or app.Text, and each dialog is answered with
    /// app.Answer, whose returned text is compared with the expected prompt.
    /// </summary>
    public class ScreenTests {
        [Fact]
        public void StartShowsTheSplashAndADisconnectedPosition() {
            File.Delete(App.SettingsFile);
            using (App app = new App()) {
                DateTime started = DateTime.Now;
                Assert.True(app.Shows("__main_imgsplash"));
                Assert.Equal("0.000000 N", app.Text("__main_lbllatitudev"));
                Assert.Equal("0.000000 E", app.Text("__main_lbllongitudev"));
                Assert.Equal("0", app.Text("__main_lblsatellitesv"));
                Assert.True(app.Shows("__main_imggpsoff"));
                Assert.False(app.Shows("__main_imggpson"));
                Assert.Equal("Connect", app.Text("__main_ibtnconnect"));
                Control buttons = app.Control("__main_pnlbuttons");
                // The button panel's bottom must lie between 60 pixels above and 10 below the
                // bottom of the main window's client area.
                Assert.InRange(app.On(() => buttons.Bottom), app.Main.ClientSize.Height - 60, app.Main.ClientSize.Height + 10);
                Assert.Equal(4, app.On(() => buttons.Controls.Count));
                Assert.Equal("Exit Menu", string.Join(" ", app.Main.Menu.MenuItems.Cast<MenuItem>().Select(item => item.Text)));
                Assert.Equal("Settings About", string.Join(" ", app.Main.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Select(item => item.Text)));
                // The splash must hide between 2.5 and 5 seconds after the program was created.
                App.Until(() => app.Shows("__main_imgsplash") ? null : "hidden");
                Assert.InRange((DateTime.Now - started).TotalSeconds, 2.5, 5);
            }
        }

        [Fact]
        public void FirstStartWritesTheDefaultsAndALaterStartReadsThemBack() {
            File.Delete(App.SettingsFile);
            using (App app = new App()) {
                // Only the first nine lines are compared, so anything the program writes after
                // them is ignored.
                Assert.Equal(new[] { "[Settings]", "COM=4", "Baud=4800", "Refresh=0.5", "Link Type=Both", "Backlight=Full", "Date Format=dd/mm/yyyy", "Time Format=HH:mm:ss", "Mail Application=Pocket Outlook" }, File.ReadAllLines(App.SettingsFile).Take(9));
            }
            File.WriteAllText(App.SettingsFile, "[Settings]\r\nCOM=2\r\nBaud=9600\r\nRefresh=3\r\nLink Type=Lat,Long\r\nBacklight=off\r\nDate Format=yyyy/mm/dd\r\nTime Format=h:mm:ss tt\r\nMail Application=WebIS FlexMail\r\nMail Recipient=jane@example.com\r\n");
            using (App app = new App()) {
                // Refresh=3 is expected to show 0.5 and Backlight=off to show Dim, while the other
                // values show as written.
                Assert.Equal("2 9600 0.5 Lat,Long Dim yyyy/mm/dd h:mm:ss tt WebIS FlexMail jane@example.com", string.Join(" ", new[] { "com", "baud", "refresh", "linktype", "backlight", "dateformat", "timeformat", "mailapp" }.Select(name => app.Text("__settings_cbx" + name)).Concat(new[] { app.Text("__settings_tbxrecipient") })));
            }
            // A file with no header and only Backlight=on must still load, showing Full.
            File.WriteAllText(App.SettingsFile, "Backlight=on\r\n");
            using (App app = new App()) {
                Assert.Equal("Full", app.Text("__settings_cbxbacklight"));
            }
        }

        [Fact]
        public void SettingsPagesSaveOnOkAndDropTheEditsOnCancel() {
            File.Delete(App.SettingsFile);
            using (App app = new App()) {
                app.Wait(app.Click("__main_mnusettings"));
                Assert.True(app.Shows("__settings_frmsettings"));
                app.Wait(app.Click("__settings_ibtnarrowright"));
                Assert.True(app.Shows("__settings_frmsettings1"));
                app.Wait(app.Click("__settings_ibtnarrowleft1"));
                Assert.False(app.Shows("__settings_frmsettings1"));
                Assert.True(app.Shows("__settings_frmsettings"));

                // Ok on the first page writes the changed baud to the file and closes the page.
                app.On(() => app.Control("__settings_cbxbaud").Text = "9600");
                app.Wait(app.Click("__settings_mnuok"));
                Assert.False(app.Shows("__settings_frmsettings"));
                Assert.Contains("Baud=9600", File.ReadAllLines(App.SettingsFile));

                app.Wait(app.Click("__main_mnusettings"));
                app.Wait(app.Click("__settings_ibtnarrowright"));
                app.On(() => app.Control("__settings_tbxrecipient").Text = "jane@example.com");
                // Ok on the second page saves its edit and closes both pages.
                app.Wait(app.Click("__settings_mnuok1"));
                Assert.False(app.Shows("__settings_frmsettings1") || app.Shows("__settings_frmsettings"));
                Assert.Contains("Mail Recipient=jane@example.com", File.ReadAllLines(App.SettingsFile));

                app.Wait(app.Click("__main_mnusettings"));
                // Cancel on the second page drops the edits made on both pages, so COM stays 4 on
                // screen and in the file.
                app.On(() => app.Control("__settings_cbxcom").Text = "7");
                app.Wait(app.Click("__settings_ibtnarrowright"));
                app.On(() => app.Control("__settings_tbxrecipient").Text = "john@example.com");
                app.Wait(app.Click("__settings_mnucancel1"));
                Assert.False(app.Shows("__settings_frmsettings1") || app.Shows("__settings_frmsettings"));
                Assert.Equal("4", app.Text("__settings_cbxcom"));
                Assert.Equal("jane@example.com", app.Text("__settings_tbxrecipient"));
                Assert.Contains("COM=4", File.ReadAllLines(App.SettingsFile));
            }
        }

        [Fact]
        public void AboutOpensAndOkClosesIt() {
            using (App app = new App()) {
                app.Wait(app.Click("__main_mnuabout"));
                Assert.True(app.Shows("__about_frmabout"));
                app.Wait(app.Click("__about_mnuok"));
                Assert.False(app.Shows("__about_frmabout"));
                Assert.True(app.Main.Visible);
            }
        }

        [Fact]
        public void ExitAsksAndOnlyYesEndsTheProgram() {
            using (App app = new App()) {
                // The click's result is kept so it can be awaited once No has closed the prompt.
                IAsyncResult click = app.Click("__main_mnuexit");
                Assert.Equal("Exit Application ?", app.Answer(DialogResult.No));
                app.Wait(click);
                // After No the program must still be running; only the later Yes ends it.
                Assert.False(app.Ended(1));
                app.Click("__main_mnuexit");
                app.Answer(DialogResult.Yes);
                Assert.True(app.Ended());
            }
        }

        [Fact]
        public void AnErrorInASubAsksWhetherToGoOn() {
            using (App app = new App()) {
                // Calling this sub directly is expected to raise the error prompt; Yes lets the
                // call finish and the program go on, No ends it.
                IAsyncResult call = app.Sub("__main_gps_gpsdecoded");
                Assert.StartsWith("An error occurred on sub __main_gps_gpsdecoded.", app.Answer(DialogResult.Yes));
                app.Wait(call);
                Assert.False(app.Ended(1));
                app.Sub("__main_gps_gpsdecoded");
                app.Answer(DialogResult.No);
                Assert.True(app.Ended());
            }
        }
    }
}
