// Mail: the accounts on Settings page 2, Choose Contact, and sending through Pocket Outlook (its
// store in /Pocket Outlook) or FlexMail (the stand-in that stubs/device.sh installs).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Dbasic.Tests {
    /// <summary>
    /// Tests the mail feature against the real store files and the current user's registry. The
    /// constructor saves nothing itself but runs after the field initializers have read the
    /// original Accounts.txt and Contacts.txt; it then overwrites both with fixed entries, adds two
    /// mail service keys, and clears the Work outbox and the two program logs. Dispose puts the
    /// saved file text back and deletes both keys. Each test starts the program through Start, then
    /// follows the mail button through the Send Email prompt and Choose Contact to either a file in
    /// the account's outbox or a logged FlexMail command line.
    /// </summary>
    public class MailTests : IDisposable {
        private const string Store = "/Pocket Outlook/";
        private const string Services = "Software\\WebIS\\Mail2\\Services";
        private const string FlexMail = "/Program Files/FlexMail/FlexMail.exe";
        private const string Recipients = "John Smith <john@example.com>; jane@example.com";
        /// <summary>
        /// A regex fragment for the mail body: the date is today's in the configured dd/MM/yyyy
        /// form, the time is matched as any \d\d:\d\d:\d\d because the seconds differ per run, and
        /// the fixed text is escaped so its dots, question mark and plus-free URL characters match
        /// literally.
        /// </summary>
        private static readonly string Body = "GPS Location. " + DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "  \\d\\d:\\d\\d:\\d\\d\r\n\r\n" + Regex.Escape("My GPS Location: \r\n48.117300,11.516666\r\n\r\nGoogle Maps: \r\nhttp://maps.google.com/maps?f=q&t=m&q=48.117300%2C11.516666&hl=en&mrt=loc");
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the files as they were
        /// before the test rewrote them, which is what Dispose writes back.
        /// </summary>
        private readonly string accounts = File.ReadAllText(Store + "Accounts.txt");
        private readonly string contacts = File.ReadAllText(Store + "Contacts.txt");
        public MailTests() {
            // Three accounts are written, but the Page 2 test expects only Work and Home in the
            // list, so the ActiveSync entry must be left out by the program.
            File.WriteAllLines(Store + "Accounts.txt", new[] { "ActiveSync", "Work", "Home" });
            // Anna's line carries a second address two fields after the first; the Browse test
            // expects it as a separate row.
            File.WriteAllLines(Store + "Contacts.txt", new[] { "Zed;Zulu;z@example.com", "Anna;Smith;anna@example.com;;a.smith@example.org" });
            // Of the two service keys only Flex One is expected in the FlexMail account list.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Services + "\\ActiveSync").SetValue("ServiceName", "ActiveSync");
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Services + "\\Flex").SetValue("ServiceName", "Flex One");
            // Removing the Work outbox lets a test require exactly one new mail file there, or
            // none at all.
            if (Directory.Exists(Store + "Outbox/Work")) {
                Directory.Delete(Store + "Outbox/Work", true);
            }
            // Both logs are deleted so App.Log returns only what this test caused.
            File.Delete("/windows/tmail.exe.log");
            File.Delete(FlexMail + ".log");
        }
        public void Dispose() {
            File.WriteAllText(Store + "Accounts.txt", accounts);
            File.WriteAllText(Store + "Contacts.txt", contacts);
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Services + "\\ActiveSync");
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Services + "\\Flex");
        }
        private static App Start(string settings) {
            // The base settings have no [Settings] header and use dd/mm/yyyy and HH:mm:ss,
            // matching the date and time pattern in Body; each test appends its own account and
            // recipient lines.
            File.WriteAllText(App.SettingsFile, "COM=4\r\nBaud=4800\r\nLink Type=Both\r\nDate Format=dd/mm/yyyy\r\nTime Format=HH:mm:ss\r\nMail Application=Pocket Outlook\r\n" + settings);
            return new App();
        }
        /// <summary>
        /// Reads the combo box entries inside app.On and copies them to an array, so the listed
        /// order can be compared directly.
        /// </summary>
        private static string[] Items(App app, string combo) {
            return app.On(() => ((ComboBox)app.Control(combo)).Items.Cast<string>().ToArray());
        }

        [Fact]
        public void Page2ListsTheAccountsAndSelectsTheSavedOnes() {
            using (App app = Start("Pocket Outlook Account=Home\r\nFlexMail Account=Flex One\r\n")) {
                Assert.Equal(new[] { "Work", "Home" }, Items(app, "__settings_cbxpoaccounts"));
                Assert.Equal(new[] { "Flex One" }, Items(app, "__settings_cbxflexmaccounts"));
                Assert.Equal("Home", app.Text("__settings_cbxpoaccounts"));
                Assert.Equal("Flex One", app.Text("__settings_cbxflexmaccounts"));
            }
        }

        [Fact]
        public void BrowseListsEachAddressAndOkTakesTheSelectedOne() {
            using (App app = Start("Mail Recipient=someone@example.com\r\n")) {
                // The grid is fetched once here and read again after each opening of Choose
                // Contact.
                DataGrid table = (DataGrid)app.Control("__settings_tblcontacts");
                app.Wait(app.Click("__main_mnusettings"));
                app.Wait(app.Click("__settings_ibtnarrowright"));
                app.Wait(app.Click("__settings_btnbrowse"));
                Assert.True(app.Shows("__settings_frmchoosecontact"));
                // Rows come out sorted by name, Anna before Zed although Zed is first in the file,
                // and each of Anna's two addresses gets its own row.
                Assert.Equal(new[] { "Anna Smith <anna@example.com>", "Anna Smith <a.smith@example.org>", "Zed Zulu <z@example.com>" }, app.On(() => Enumerable.Range(0, 3).Select(row => (string)table[row, 0]).ToArray()));
                Assert.Equal(0, app.On(() => table.CurrentCell.RowNumber));
                // Cancel must leave the saved recipient in the text box unchanged.
                app.Wait(app.Click("__settings_mnuchoosecontactcancel"));
                Assert.Equal("someone@example.com", app.Text("__settings_tbxrecipient"));

                app.Wait(app.Click("__settings_btnbrowse"));
                // OnMouseDown is protected, so it is invoked by reflection at a point 5 pixels
                // inside row 2, column 0, selecting the Zed row as a tap would.
                app.On(() => {
                    Rectangle cell = table.GetCellBounds(2, 0);
                    return typeof(DataGrid).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(table, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0) });
                });
                app.Wait(app.Click("__settings_mnuchoosecontactok"));
                Assert.False(app.Shows("__settings_frmchoosecontact"));
                Assert.Equal("Zed Zulu <z@example.com>", app.Text("__settings_tbxrecipient"));
            }
        }

        [Fact]
        public void MailThroughPocketOutlookGoesToTheAccountsOutbox() {
            using (App app = Start("Pocket Outlook Account=Work\r\nMail Recipient=" + Recipients + "\r\n")) {
                app.ConnectWithFix();
                // The click is not awaited because the Send Email prompt blocks it until answered.
                app.Click("__main_ibtnmail");
                Assert.Equal("Send Email ?", app.Answer(DialogResult.Yes));
                App.Until(() => app.Shows("__settings_frmchoosecontact") ? "shown" : null);
                // The dialog opens prefilled with the saved Mail Recipient.
                Assert.Equal(Recipients, app.Text("__settings_tbxchoosecontact"));
                app.Click("__settings_mnuchoosecontactok");
                Assert.Equal("A New mail is created in the outbox of pocket outlook.", app.Answer());
                string mail = File.ReadAllText(Directory.GetFiles(Store + "Outbox/Work").Single());
                // In the written mail the display name John Smith is quoted while the bare address
                // stays as it is, and the whole file must match from start to end.
                Assert.Matches("^To: \"John Smith\" <john@example\\.com>; jane@example\\.com\r\nSubject: GPS Location\r\n\r\n" + Body + "$", mail);
                // tmail.exe is expected to be run once with only -service.
                Assert.Equal("-service\n", App.Log("/windows/tmail.exe.log"));
            }
        }

        [Fact]
        public void MailThroughFlexMailStartsItWithTheMail() {
            using (App app = Start("Mail Application=WebIS FlexMail\r\nFlexMail Account=Flex One\r\nMail Recipient=" + Recipients + "\r\n")) {
                app.ConnectWithFix();
                app.Click("__main_ibtnmail");
                app.Answer(DialogResult.Yes);
                App.Until(() => app.Shows("__settings_frmchoosecontact") ? "shown" : null);
                app.Wait(app.Click("__settings_mnuchoosecontactok"));
                string started = App.Log(FlexMail + ".log");
                // FlexMail gets the recipient string as typed, the account's service name, the
                // subject and the same body, each in double quotes.
                Assert.Matches("^-new -service \"Flex One\" -to \"John Smith <john@example\\.com>; jane@example\\.com\" -subject \"GPS Location\" -body \"" + Body + "\"\n$", started);
            }
        }

        [Fact]
        public void MailIsRefusedWithoutAccountFlexMailOrValidAddress() {
            // With no account in the settings, mail stops at No Account specified.
            using (App app = Start("")) {
                app.ConnectWithFix();
                app.Click("__main_ibtnmail");
                app.Answer(DialogResult.Yes);
                Assert.Equal("No Account specified.", app.Answer());

                // Moving FlexMail.exe away makes the program report it missing; the finally block
                // moves it back so later tests still find it.
                app.On(() => app.Control("__settings_cbxmailapp").Text = "WebIS FlexMail");
                File.Move(FlexMail, FlexMail + ".away");
                try {
                    app.Click("__main_ibtnmail");
                    app.Answer(DialogResult.Yes);
                    Assert.Equal("FlexMail Not Found.", app.Answer());
                } finally {
                    File.Move(FlexMail + ".away", FlexMail);
                }

                app.On(() => app.Control("__settings_cbxmailapp").Text = "Pocket Outlook");
                app.On(() => app.Control("__settings_cbxpoaccounts").Text = "Work");
                app.Click("__main_ibtnmail");
                app.Answer(DialogResult.Yes);
                App.Until(() => app.Shows("__settings_frmchoosecontact") ? "shown" : null);
                // An address without @ is refused, Choose Contact stays open, and no Work outbox
                // is created.
                app.On(() => app.Control("__settings_tbxchoosecontact").Text = "nobody");
                app.Click("__settings_mnuchoosecontactok");
                Assert.Equal("Not a valid email address!", app.Answer());
                Assert.True(app.Shows("__settings_frmchoosecontact"));
                Assert.False(Directory.Exists(Store + "Outbox/Work"));
            }
        }
    }
}
