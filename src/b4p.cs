/*
 * A GPS position tool for a handheld device. It builds its forms, reads a settings file, connects
 * to a serial GPS receiver when the user asks, and shows latitude, longitude and satellite count.
 * It can share the position by SMS, email, a note file or the clipboard. The constructor runs
 * initialize (event table and controls), then _globals (variable reset), then __main_app_start
 * (layout, settings), then the message loop. Every created object is kept by name in htControls.
 * Connection and position state live in string fields that the click handlers check before acting.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Dbasic.EnhancedControls;

namespace Dbasic {
    /// <summary>
    /// Holds the whole program: the control fields, the name-keyed registries, the event subs and
    /// the helpers those subs share.
    /// </summary>
    public class b4p {
        public Dbasic.EnhancedControls.CEnhancedForm mainForm;
        public Dbasic.EnhancedControls.CEnhancedForm shownForm;
        public Dbasic.EnhancedControls.CEnhancedObject CEnhancedObject;
        public System.Collections.CaseInsensitiveComparer caseNotCompare;
        public System.Collections.Comparer caseCompare;
        public CCompareNumbers numbersCompare;
        /// <summary>
        /// Set when the user declines to continue after an error or when CloseProgram runs. While
        /// it is set, ShowError returns at once without a dialog.
        /// </summary>
        public bool quitFlag;
        private Other Other;
        public string dateFormat;
        public string timeFormat;
        public string b4pdir;
        private string cPPC;
        /// <summary>
        /// The thread that ran the constructor, which is also the one that later runs the message
        /// loop.
        /// </summary>
        public System.Threading.Thread tdRunning;
        /// <summary>
        /// Receives exceptions that handlers swallow or turn into a plain warning, so the last
        /// failure can still be inspected.
        /// </summary>
        public System.Exception lastError;
        private string[] var__main_args;
        private Dbasic.EnhancedControls.CEnhancedForm __about_frmabout;
        private Dbasic.EnhancedControls.CEnhancedLabel __about_lbltester;
        private Dbasic.EnhancedControls.CEnhancedLabel __about_lblby;
        private Dbasic.EnhancedControls.CEnhancedLabel __about_lblversion;
        private Dbasic.EnhancedControls.CEnhancedLabel __about_lblapp;
        private Dbasic.EnhancedControls.CEnhancedImage __about_imgabout;
        private Dbasic.EnhancedControls.CEnhancedMenu __about_mnuok;
        private Dbasic.EnhancedControls.CEnhancedForm __settings_frmsettings;
        private Dbasic.EnhancedControls.CEnhancedImageButton __settings_ibtnarrowright;
        private Dbasic.EnhancedControls.CEnhancedImageButton __settings_ibtnarrowleft;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxtimeformat;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxdateformat;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lbltimeformat;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lbldateformat;
        private Dbasic.EnhancedControls.CEnhancedPanel __settings_panel4;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblpage1;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblbacklight;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxbacklight;
        private Dbasic.EnhancedControls.CEnhancedPanel __settings_panel1;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblcomsettings;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lbllinktype;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxlinktype;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblseconds;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxrefresh;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblrefresh;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxbaud;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxcom;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblbaud;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblcom;
        private Dbasic.EnhancedControls.CEnhancedPanel __settings_panel2;
        private Dbasic.EnhancedControls.CEnhancedMenu __settings_mnuok;
        private Dbasic.EnhancedControls.CEnhancedMenu __settings_mnucancel;
        private Dbasic.EnhancedControls.CEnhancedForm __settings_frmchoosecontact;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblchoosecontact1;
        private Dbasic.EnhancedControls.CEnhancedTextBox __settings_tbxchoosecontact;
        private Dbasic.EnhancedControls.CEnhancedTable __settings_tblcontacts;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblchoosecontact;
        private Dbasic.EnhancedControls.CEnhancedMenu __settings_mnuchoosecontactok;
        private Dbasic.EnhancedControls.CEnhancedMenu __settings_mnuchoosecontactcancel;
        private Dbasic.EnhancedControls.CEnhancedForm __settings_frmsettings1;
        private Dbasic.EnhancedControls.CEnhancedImageButton __settings_ibtnarrowright1;
        private Dbasic.EnhancedControls.CEnhancedImageButton __settings_ibtnarrowleft1;
        private Dbasic.EnhancedControls.CEnhancedButton __settings_btnbrowse;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblpage2;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblrecipeint;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblflexmaccounts;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblpoaccount;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblmailapp;
        private Dbasic.EnhancedControls.CEnhancedLabel __settings_lblmailsettings1;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxmailapp;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxpoaccounts;
        private Dbasic.EnhancedControls.CEnhancedCombo __settings_cbxflexmaccounts;
        private Dbasic.EnhancedControls.CEnhancedTextBox __settings_tbxrecipient;
        private Dbasic.EnhancedControls.CEnhancedPanel __settings_panel3;
        private Dbasic.EnhancedControls.CEnhancedMenu __settings_mnuok1;
        private Dbasic.EnhancedControls.CEnhancedMenu __settings_mnucancel1;
        private Dbasic.EnhancedControls.CEnhancedForm __main_frmmain;
        private Dbasic.EnhancedControls.CEnhancedTimer __main_timer2;
        private Dbasic.EnhancedControls.CEnhancedImage __main_imgsplash;
        private Dbasic.EnhancedControls.CEnhancedImageButton __main_ibtnconnect;
        private Dbasic.EnhancedControls.CEnhancedImage __main_imggpson;
        private Dbasic.EnhancedControls.CEnhancedImage __main_imggpsoff;
        private Dbasic.EnhancedControls.CEnhancedTimer __main_timer1;
        private Dbasic.EnhancedControls.CEnhancedLabel __main_lblsatellitesv;
        private Dbasic.EnhancedControls.CEnhancedLabel __main_lblsatellites;
        private Dbasic.EnhancedControls.CEnhancedLabel __main_lbllongitudev;
        private Dbasic.EnhancedControls.CEnhancedLabel __main_lbllatitudev;
        private Dbasic.EnhancedControls.CEnhancedLabel __main_lbllongitude;
        private Dbasic.EnhancedControls.CEnhancedLabel __main_lbllatitude;
        private Dbasic.EnhancedControls.CEnhancedPanel __main_pnlbuttons;
        private Dbasic.EnhancedControls.CEnhancedImageButton __main_ibtnnotes;
        private Dbasic.EnhancedControls.CEnhancedImageButton __main_ibtnclipboard;
        private Dbasic.EnhancedControls.CEnhancedImageButton __main_ibtnmail;
        private Dbasic.EnhancedControls.CEnhancedImageButton __main_ibtnsms;
        private Dbasic.EnhancedControls.CEnhancedMenu __main_mnuexit;
        private Dbasic.EnhancedControls.CEnhancedMenu __main_mnumenu;
        private Dbasic.EnhancedControls.CEnhancedMenu __main_mnusettings;
        private Dbasic.EnhancedControls.CEnhancedMenu __main_mnuabout;
        private Email.Message __main_message;
        private Email.EmailSender __main_emailsender;
        private Email.PimCollection __main_contactscollection;
        private DecodeGPS.GPS __main_gps;
        private Email.Contact __main_contact;
        private Serial.Serial __main_serial;
        private System.Hardware __main_hw;
        private Registry.Registry __main_reg;
        private string[] var__settings_accounts;
        private string[] var__settings_contacts;
        /// <summary>
        /// The constructor does all the work, including Application.Run, so Main returns only after
        /// the program has finished.
        /// </summary>
        private static void Main(string[] args) {
            new b4p(args);
        }
        /// <summary>
        /// Controls that implement IEnhancedControl take the event directly. Anything else in
        /// htControls, such as library objects, is routed through CEnhancedObject together with its
        /// registered name.
        /// </summary>
        private void AddRuntimeEvent(string name, string eventName, string subName) {
            if (htControls[name] is IEnhancedControl) {
                ((IEnhancedControl)htControls[name]).AddRunTimeEvent(eventName, subName);
                return;
            }
            CEnhancedObject.AddRunTimeEvent(htControls[name], name, eventName, subName);
        }
        /// <summary>
        /// Empty text and "0" count as equal in either order, so ("", "0") and ("0", "") both give
        /// true. Any other pair needs an exact, case-sensitive match.
        /// </summary>
        public bool CompareEqual(string lSide, string rSide) {
            if (lSide == "" && rSide == "0" || lSide == "0" && rSide == "") {
                return true;
            }
            return lSide == rSide;
        }
        /// <summary>
        /// One-sided form of CompareEqual. LCompareEqual("", "0") is true but LCompareEqual("0",
        /// "") is false, so an empty mode string passed where "0" is tested behaves like "0".
        /// </summary>
        public bool LCompareEqual(string lSide, string rSide) {
            if (lSide == "" && rSide == "0") {
                return true;
            }
            return lSide == rSide;
        }
        /// <summary>
        /// Mirror of LCompareEqual: only a left "0" against a right "" is widened. For example,
        /// RCompareEqual("0", "") is true and RCompareEqual("", "0") is false.
        /// </summary>
        public bool RCompareEqual(string lSide, string rSide) {
            if (lSide == "0" && rSide == "") {
                return true;
            }
            return lSide == rSide;
        }
        /// <summary>
        /// Returns true when the program is quitting, either because it already was or because the
        /// user answered No. Returns false when the user chose to continue.
        /// </summary>
        public bool ShowError(System.Exception ex, string subName) {
            // Restores the normal cursor first, so a wait cursor left by the failing sub does not
            // stay over the dialog.
            Cursor.Current = Cursors.Default;
            // Errors raised during shutdown are dropped silently instead of opening a dialog for
            // each one.
            if (quitFlag) {
                return true;
            }
            // Every enabled timer is paused while the modal dialog is open. Otherwise a tick, such
            // as the serial poll, could fire and raise further errors behind it.
            ArrayList pausedTimers = new ArrayList();
            foreach (DictionaryEntry entry in htControls) {
                object control = entry.Value;
                if (control is System.Windows.Forms.Timer && ((System.Windows.Forms.Timer)control).Enabled) {
                    ((System.Windows.Forms.Timer)control).Enabled = false;
                    pausedTimers.Add(control);
                }
            }
            // The message names the failing sub by the string each caller passes in.
            string message = "An error occurred on sub " + subName + ".\r\n\r\n" + ex.Message + "\r\nContinue?";
            // Answering No marks the program as quitting and closes the main form when one is set.
            // The paused timers stay off in that case.
            if (MessageBox.Show(message, "Basic4ppc", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No) {
                quitFlag = true;
                if (mainForm != null) {
                    mainForm.Close();
                }
                return true;
            }
            // Only the timers that this call disabled are turned back on, so timers that were
            // already off stay off.
            foreach (System.Windows.Forms.Timer timer in pausedTimers) {
                timer.Enabled = true;
            }
            return false;
        }
        /// <summary>
        /// Tears down in a fixed order. quitFlag goes first so that any error raised during
        /// teardown stays silent. Then open streams are closed, non-main forms are closed, timers
        /// are stopped, and every disposable object is disposed. Finally the registries are
        /// emptied.
        /// </summary>
        public void CloseProgram() {
            quitFlag = true;
            shownForm = null;
            if (CEnhancedObject.htShemotAzamim != null) {
                CEnhancedObject.htShemotAzamim.Clear();
            }
            // Each stream in htStreams is closed before the table is cleared, so no file handle
            // outlives the program.
            foreach (DictionaryEntry stream in htStreams) {
                ((IStream)stream.Value).Close();
            }
            htStreams.Clear();
            // The main form is skipped for Close here but still reaches the Dispose step below,
            // like every other IDisposable in the table.
            foreach (DictionaryEntry entry in htControls) {
                object control = entry.Value;
                if (control is Dbasic.EnhancedControls.CEnhancedForm && control != mainForm) {
                    ((Dbasic.EnhancedControls.CEnhancedForm)control).Close();
                } else if (control is System.Windows.Forms.Timer) {
                    ((System.Windows.Forms.Timer)control).Enabled = false;
                }
                // A failing Dispose is swallowed, so one bad object cannot stop the rest of the
                // table from being released.
                try {
                    if (control is IDisposable) {
                        ((IDisposable)control).Dispose();
                    }
                } catch {
                }
            }
            htControls.Clear();
            GC.Collect();
            Cursor.Current = Cursors.Default;
        }
        public System.Drawing.Color transColor = System.Drawing.Color.Violet;
        public System.Drawing.SolidBrush foreBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Violet);
        /// <summary>
        /// Maps each sub name to a del0, del1 or del2 delegate. It is filled in initialize.
        /// </summary>
        public System.Collections.Hashtable htSubs = new System.Collections.Hashtable();
        /// <summary>
        /// Name-to-object registry for every form, control, timer and library object. Hashtable.Add
        /// throws on a duplicate key, which is why subs remove an old entry before registering a
        /// new object under the same name.
        /// </summary>
        public System.Collections.Hashtable htControls = new System.Collections.Hashtable();
        public System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();
        public string sender = "";
        /// <summary>
        /// Open file streams by key. A key must be released with CloseStream before the same key
        /// can be added again.
        /// </summary>
        public System.Collections.Hashtable htStreams = new System.Collections.Hashtable();
        private System.Random rnd = new System.Random();
        /// <summary>
        /// "0" means the contact form only picks a recipient for the settings. "1" means it
        /// collects recipients and then sends the mail.
        /// </summary>
        private string var__settings_choosecontactmode = "";
        private string var__settings_flexmailapppath = "";
        /// <summary>
        /// Holds the text "true" or "false" rather than a bool. Every check compares it with
        /// LCompareEqual.
        /// </summary>
        private string var__main_serialportconnected = "";
        /// <summary>
        /// Set to "0.000000" on connect. The share buttons treat that value as no fix yet until the
        /// first decoded position replaces it.
        /// </summary>
        private string var__main_lat = "";
        private string var__main_long = "";
        private string var__main_numofsat = "";
        /// <summary>
        /// Position text built by the mail button and read later by __main_sendmail after the user
        /// picks recipients.
        /// </summary>
        private string var__main_mailmsg = "";
        /// <summary>
        /// Any exception that escapes the setup steps is shown as a load error. Errors inside
        /// __main_app_start are handled by that sub's own ShowError.
        /// </summary>
        public b4p(string[] args) {
            try {
                CEnhancedObject = new Dbasic.EnhancedControls.CEnhancedObject(this);
                this.Other = new Other(this);
                dateFormat = "MM/dd/yyyy";
                timeFormat = "HH:mm";
                tdRunning = System.Threading.Thread.CurrentThread;
                b4pdir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                cPPC = "true";
                // CodeBase comes back as a "file:\" URI (a "file:/" one under Mono), and the
                // "file:\" or "file:" prefix is cut to leave a plain directory. cPPC stays "true"
                // unless this prefix was present and the platform is not Windows CE.
                if (b4pdir.StartsWith("file:\\") || b4pdir.StartsWith("file:/")) {
                    b4pdir = b4pdir.Remove(0, b4pdir.StartsWith("file:\\") ? 6 : 5);
                    if (Environment.OSVersion.Platform != PlatformID.WinCE) {
                        cPPC = "false";
                    }
                }
                // The startup order matters. initialize must create the controls before _globals
                // and __main_app_start touch them.
                var__main_args = args;
                initialize();
                _globals();
                __main_app_start();
                // shownForm is read only after __main_app_start has called show on the main form.
                // If it is still null, no message loop runs and the constructor returns.
                if (shownForm != null) {
                    Application.Run(shownForm);
                }
            } catch (Exception ex) {
                MessageBox.Show("Error loading program.\n" + ex.Message, "Basic4ppc", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// Resets every per-program variable to its starting value. The returned empty string
        /// matches the string result that all subs share.
        /// </summary>
        private string _globals() {
            var__settings_accounts = new string[0];
            var__settings_contacts = new string[0];
            var__settings_flexmailapppath = "";
            var__settings_choosecontactmode = "0";
            var__main_serialportconnected = "false";
            var__main_lat = "";
            var__main_long = "";
            var__main_numofsat = "";
            var__main_mailmsg = "";
            return "";
        }
        /// <summary>
        /// Empty text counts as 0, so ParseNumber("") gives 0 and ParseNumber("12.5") gives 12.5.
        /// Other text is parsed with the fixed en-US culture and throws if it is not a number.
        /// </summary>
        private static double ParseNumber(string value) {
            return value == "" ? 0d : double.Parse(value, cul);
        }
        /// <summary>
        /// Usable form height: the screen height minus a fixed 52. On a 320-pixel screen this gives
        /// 268, which the layout code in __main_app_start and
        /// __settings_choosecontactsformvisibility builds on.
        /// </summary>
        private static int FormHeight() {
            return Screen.PrimaryScreen.Bounds.Height - 52;
        }
        private static void ShowWarning(string message) {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }
        private static bool AskYesNo(string question) {
            return MessageBox.Show(question, "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }
        /// <summary>
        /// Shows the warning and falls back to ShowError only if the message box itself throws. It
        /// always returns "", so callers can write return ShowFailure(...) in their catch blocks.
        /// </summary>
        private string ShowFailure(string message, string subName) {
            try {
                ShowWarning(message);
            } catch (Exception ex) {
                ShowError(ex, subName);
            }
            return "";
        }
        /// <summary>
        /// htControls.Add throws when the name is already present, so callers remove the old name
        /// first. The reverse entry in htShemotAzamim is added only when the object is not yet a
        /// key, because Hashtable.Add would also throw there.
        /// </summary>
        private void RegisterObject(string name, object value) {
            htControls.Add(name, value);
            if (!CEnhancedObject.htShemotAzamim.Contains(value)) {
                CEnhancedObject.htShemotAzamim.Add(value, name);
            }
        }
        /// <summary>
        /// Does nothing for an unknown key. Removing the entry frees the key, so the next write or
        /// read can Add a stream under the same name.
        /// </summary>
        private void CloseStream(string key) {
            if (htStreams.Contains(key)) {
                ((IStream)htStreams[key]).Close();
                htStreams.Remove(key);
                GC.Collect();
            }
        }
        /// <summary>
        /// Builds the text to share from the cached lat and long strings. Mode "0" joins them with
        /// a literal comma. Any other mode joins them with the URL-encoded %2C, and mode "1" also
        /// appends extra query parameters. An empty mode behaves like "0" because of LCompareEqual.
        /// </summary>
        private string __main_createmessage(string var__main_mode1) {
            try {
                string coordinates = "My GPS Location: \r\n";
                coordinates = coordinates + var__main_lat + "," + var__main_long;
                string link = "Google Maps: \r\n";
                link += "http://maps.google.com/maps?f=q&t=m&q=";
                link += var__main_lat;
                if (LCompareEqual(var__main_mode1, "0")) {
                    link += ",";
                } else {
                    link += "%2C";
                }
                link += var__main_long;
                if (LCompareEqual(var__main_mode1, "1")) {
                    link += "&hl=en&mrt=loc";
                }
                string message = "";
                // The link-type combo picks the output. Index 0 is the link only, index 1 is the
                // coordinates only, and index 2 is both. Any other index, such as -1 when nothing
                // is selected, returns "". For example, lat 51.500000, long -0.120000 and index 1
                // give "My GPS Location: \r\n51.500000,-0.120000".
                int linkType = __settings_cbxlinktype.SelectedIndex;
                if (linkType == 0) {
                    message = link;
                } else if (linkType == 1) {
                    message = coordinates;
                } else if (linkType == 2) {
                    message = coordinates + "\r\n\r\n" + link;
                }
                return message;
            } catch (Exception ex) {
                ShowError(ex, "__main_createmessage");
                return "";
            }
        }
        private string __settings_frmsettings_close() {
            return "";
        }
        /// <summary>
        /// Cancel reloads the settings from the file so that unsaved combo edits are discarded, and
        /// only then closes page 1.
        /// </summary>
        private string __settings_mnucancel_click() {
            try {
                __settings_readsettings();
                __settings_frmsettings.close();
            } catch (Exception ex) {
                ShowError(ex, "__settings_mnucancel_click");
            }
            return "";
        }
        /// <summary>
        /// Rebuilds the contact list each time the form is shown. The table column is created once
        /// on first show. The contact and collection objects are re-created and re-registered under
        /// their fixed names.
        /// </summary>
        private string __settings_frmchoosecontact_show() {
            try {
                // AcceptChanges after Clear commits the removed rows, leaving an empty table
                // before the new rows are added.
                __settings_tblcontacts.dataTable.Clear();
                __settings_tblcontacts.dataTable.AcceptChanges();
                if (__settings_tblcontacts.dataTable.Columns.Count == 0) {
                    __settings_tblcontacts.AddCol(typeof(string), "Contacts", 400, false);
                    __settings_tblcontacts.Font = new Font(__settings_tblcontacts.Font.Name, 8f, __settings_tblcontacts.Font.Style);
                    __settings_tblcontacts.GridLineColor = __settings_tblcontacts.propColor;
                }
                htControls.Remove("__main_contact");
                __main_contact = new Email.Contact();
                RegisterObject("__main_contact", __main_contact);
                htControls.Remove("__main_contactscollection");
                __main_contactscollection = new Email.PimCollection("Contacts");
                RegisterObject("__main_contactscollection", __main_contactscollection);
                // Rows come out in first-name order, because sorting happens before the loop reads
                // items by index.
                __main_contactscollection.SortItems("FirstName", false);
                for (int index = 0; index < __main_contactscollection.Count; index++) {
                    __main_contact.Value = __main_contactscollection.GetItem(index);
                    // A contact gives one row per non-empty address, up to three. For example, a
                    // contact with two addresses appears twice, each row as "First Last
                    // <address>".
                    string[] addresses = new string[] { __main_contact.Email1Address, __main_contact.Email2Address, __main_contact.Email3Address };
                    foreach (string address in addresses) {
                        if (address != "") {
                            __settings_tblcontacts.AddRow(new object[] { __main_contact.FirstName + " " + __main_contact.LastName + " <" + address + ">" });
                        }
                    }
                }
                // The first row is selected only when rows exist. Setting CurrentCell on an empty
                // grid is avoided.
                if (__settings_tblcontacts.dataTable.DefaultView.Count > 0) {
                    __settings_tblcontacts.CurrentCell = new DataGridCell(0, __settings_tblcontacts.dataTable.Columns["Contacts"].Ordinal);
                }
            } catch (Exception ex) {
                ShowError(ex, "__settings_frmchoosecontact_show");
            }
            return "";
        }
        /// <summary>
        /// The right arrow opens page 2 of the settings over page 1. Page 2's left arrow closes it
        /// again.
        /// </summary>
        private string __settings_ibtnarrowright_click() {
            try {
                __settings_frmsettings1.show();
            } catch (Exception ex) {
                ShowError(ex, "__settings_ibtnarrowright_click");
            }
            return "";
        }
        /// <summary>
        /// Puts the connection and the screen back into the disconnected state: timer stopped, flag
        /// "false", button text reset, off icon shown, zeroed readouts and normal backlight.
        /// </summary>
        private string __main_disconnect() {
            try {
                // There is no port to close when the first connect failed before it was made.
                if (__main_serial != null) {
                    __main_serial.PortOpen = false;
                }
                __main_timer1.Enabled = false;
                var__main_serialportconnected = "false";
                __main_ibtnconnect.Text = "Connect";
                __main_imggpson.Visible = false;
                __main_imggpsoff.Visible = true;
                __main_lbllatitudev.Text = "0.000000 N";
                __main_lbllongitudev.Text = "0.000000 E";
                __main_lblsatellitesv.Text = "0";
                __main_hw.BackLightNormal();
            } catch (Exception ex) {
                // A failure while disconnecting is treated as fatal. The program closes through
                // the main form when it exists, otherwise through CloseProgram.
                lastError = ex;
                try {
                    ShowWarning("Fatal Error. Application is Closing.");
                    if (mainForm != null) {
                        mainForm.Close();
                    } else {
                        CloseProgram();
                    }
                } catch (Exception inner) {
                    ShowError(inner, "__main_disconnect");
                }
            }
            return "";
        }
        /// <summary>
        /// Closing without a choice resets the contact form to its pick-only layout for the next
        /// time it opens.
        /// </summary>
        private string __settings_mnuchoosecontactcancel_click() {
            try {
                __settings_frmchoosecontact.close();
                var__settings_choosecontactmode = "0";
                __settings_choosecontactsformvisibility(var__settings_choosecontactmode);
            } catch (Exception ex) {
                ShowError(ex, "__settings_mnuchoosecontactcancel_click");
            }
            return "";
        }
        /// <summary>
        /// Lays out the screens for the real form height, creates the hardware object, shows the
        /// main form, loads the mail accounts and the settings, and starts the splash timer.
        /// </summary>
        private string __main_app_start() {
            try {
                int formHeight = FormHeight();
                // These offsets reproduce the designer positions for a 268-pixel form. For
                // example, the button panel top becomes 268 - 60 + 2 = 210 and the connect button
                // top becomes 268 - 34 - 69 = 165.
                __main_pnlbuttons.Top = formHeight - __main_pnlbuttons.Height + 2;
                __main_ibtnconnect.Top = formHeight - __main_ibtnconnect.Height - 69;
                // Centers the splash image. On a 240-wide screen with height 268, the 150x230
                // image lands at left 45, top 19.
                __main_imgsplash.Left = (Screen.PrimaryScreen.Bounds.Width - __main_imgsplash.Width) / 2;
                __main_imgsplash.Top = (formHeight - __main_imgsplash.Height) / 2;
                __settings_ibtnarrowleft.Top = formHeight - 43;
                __settings_ibtnarrowright.Top = __settings_ibtnarrowleft.Top;
                __settings_ibtnarrowleft1.Top = __settings_ibtnarrowleft.Top;
                __settings_ibtnarrowright1.Top = __settings_ibtnarrowleft.Top;
                __settings_lblpage1.Top = formHeight - 23;
                __settings_lblpage2.Top = __settings_lblpage1.Top;
                __settings_tbxchoosecontact.Top = formHeight - 38;
                __main_imgsplash.Visible = true;
                // The old entry is removed before the new hardware object is registered under the
                // same name, because the registry rejects duplicate names.
                htControls.Remove("__main_hw");
                __main_hw = new System.Hardware();
                RegisterObject("__main_hw", __main_hw);
                // The on icon sits exactly over the off icon, so toggling their Visible flags
                // swaps one picture for the other in place.
                __main_imggpson.Top = __main_imggpsoff.Top;
                __main_imggpson.Left = __main_imggpsoff.Left;
                __main_imggpson.Visible = false;
                __main_frmmain.show();
                // Both account lists must be filled before __settings_readsettings runs, because
                // it applies a saved account only when its combo already has items.
                __settings_getmailaccounts("0");
                __settings_getmailaccounts("1");
                __settings_readsettings();
                // The splash stays up until the first timer2 tick hides it.
                __main_timer2.Enabled = true;
            } catch (Exception ex) {
                ShowError(ex, "__main_app_start");
            }
            return "";
        }
        /// <summary>
        /// Opens the contact form in its current mode. Coming from the settings page that mode is
        /// "0", so OK copies the selected row into the recipient box.
        /// </summary>
        private string __settings_btnbrowse_click() {
            try {
                __settings_frmchoosecontact.show();
            } catch (Exception ex) {
                ShowError(ex, "__settings_btnbrowse_click");
            }
            return "";
        }
        /// <summary>
        /// Mode "0" fills the account combo from the mail library. Mode "1" reads the mail
        /// program's install folder and its account services from the registry. Any other mode does
        /// nothing. Any exception is only stored in lastError, so the combo keeps whatever it held
        /// when the failure happened.
        /// </summary>
        private string __settings_getmailaccounts(string var__settings_mailapp) {
            try {
                if (LCompareEqual(var__settings_mailapp, "0")) {
                    htControls.Remove("__main_emailsender");
                    __main_emailsender = new Email.EmailSender();
                    RegisterObject("__main_emailsender", __main_emailsender);
                    var__settings_accounts = __main_emailsender.GetAccounts();
                    __settings_cbxpoaccounts.Items.Clear();
                    // Null entries become "", and one reserved account name, compared lower-cased
                    // with cul, is left out of the list.
                    foreach (string entry in var__settings_accounts) {
                        string account = entry == null ? "" : entry;
                        if (account.ToLower(cul) != "activesync") {
                            __settings_cbxpoaccounts.Items.Add(account);
                        }
                    }
                } else if (LCompareEqual(var__settings_mailapp, "1")) {
                    // Each registry root needs its own Registry object, so the object is
                    // re-created and re-registered before each RootKey call.
                    htControls.Remove("__main_reg");
                    __main_reg = new Registry.Registry();
                    RegisterObject("__main_reg", __main_reg);
                    __main_reg.RootKey(2147483650u);
                    var__settings_flexmailapppath = __main_reg.GetString("Security\\AppInstall\\WebIS FlexMail 4", "InstallDir");
                    // The executable name is appended only when the install folder was found, so
                    // an empty path still means that the program is absent.
                    if (!LCompareEqual(var__settings_flexmailapppath, "")) {
                        var__settings_flexmailapppath += "\\FlexMail.exe";
                    }
                    htControls.Remove("__main_reg");
                    __main_reg = new Registry.Registry();
                    RegisterObject("__main_reg", __main_reg);
                    __main_reg.RootKey(2147483649u);
                    // Each service subkey name is looked up again for its ServiceName value, and
                    // that display name is what the combo shows.
                    var__settings_accounts = __main_reg.GetSubKeyNames("Software\\WebIS\\Mail2\\Services");
                    __settings_cbxflexmaccounts.Items.Clear();
                    foreach (string entry in var__settings_accounts) {
                        string service = entry == null ? "" : entry;
                        if (service.ToLower(cul) != "activesync") {
                            __settings_cbxflexmaccounts.Items.Add(__main_reg.GetString("Software\\WebIS\\Mail2\\Services\\" + service, "ServiceName"));
                        }
                    }
                }
            } catch (Exception ex) {
                lastError = ex;
            }
            return "";
        }
        /// <summary>
        /// Page 2's OK closes page 2 first, then runs page 1's OK, which saves all settings and
        /// closes page 1.
        /// </summary>
        private string __settings_mnuok1_click() {
            try {
                __settings_frmsettings1.close();
                __settings_mnuok_click();
            } catch (Exception ex) {
                ShowError(ex, "__settings_mnuok1_click");
            }
            return "";
        }
        private string __settings_parse_mailaddress() {
            try {
                __settings_tbxchoosecontact.Text = __settings_trim(__settings_tbxchoosecontact.Text);
                if (__settings_tbxchoosecontact.Text.Length > 0) {
                    // The box is emptied after splitting, then rebuilt entry by entry from the
                    // split parts.
                    var__settings_contacts = __settings_tbxchoosecontact.Text.Split(';');
                    __settings_tbxchoosecontact.Text = "";
                    foreach (string item in var__settings_contacts) {
                        string entry = item == null ? "" : item;
                        string displayName;
                        string address;
                        // Without "<", the whole trimmed entry is the address and there is no
                        // name.
                        int start = entry.IndexOf("<", 0);
                        if (start == -1) {
                            displayName = "";
                            address = __settings_trim(entry);
                        } else {
                            // The name is the text before "<" with the one character just before
                            // it dropped. Math.Max keeps the length at 0 when "<" is the first
                            // character. The address keeps its angle brackets.
                            displayName = this.Other.SubString(entry, 0, Math.Max(start - 1, 0));
                            address = this.Other.SubString(entry, start, entry.IndexOf(">", 0) - start + 1);
                            displayName = __settings_trim(displayName);
                            // Quotes are added only on the sides that lack them, so a name already
                            // in quotes is not quoted twice.
                            if (displayName.Length > 0) {
                                if (displayName[0] != '"') {
                                    displayName = "\"" + displayName;
                                }
                                if (displayName[displayName.Length - 1] != '"') {
                                    displayName += "\"";
                                }
                            }
                        }
                        // Entries are kept only when "@" appears anywhere in the entry, the name
                        // part included.
                        if (entry.IndexOf("@", 0) != -1) {
                            if (__settings_tbxchoosecontact.Text != "") {
                                __settings_tbxchoosecontact.Text = __settings_tbxchoosecontact.Text + "; ";
                            }
                            __settings_tbxchoosecontact.Text = __settings_tbxchoosecontact.Text + displayName;
                            if (!LCompareEqual(displayName, "")) {
                                __settings_tbxchoosecontact.Text = __settings_tbxchoosecontact.Text + " ";
                            }
                            __settings_tbxchoosecontact.Text = __settings_tbxchoosecontact.Text + address;
                        }
                    }
                }
            } catch (Exception ex) {
                ShowError(ex, "__settings_parse_mailaddress");
            }
            return "";
        }
        /// <summary>
        /// Opens page 1 of the settings. The combos still hold the values last read or saved.
        /// </summary>
        private string __main_mnusettings_click() {
            try {
                __settings_frmsettings.show();
            } catch (Exception ex) {
                ShowError(ex, "__main_mnusettings_click");
            }
            return "";
        }
        /// <summary>
        /// Returns the path cached by __settings_getmailaccounts("1"). It is "" when the install
        /// folder was not found.
        /// </summary>
        private string __settings_getflexmailapppath() {
            return var__settings_flexmailapppath;
        }
        /// <summary>
        /// Toggles the connection. When disconnected it opens the serial port, creates the GPS
        /// decoder, starts the poll timer and updates the screen. When connected it calls
        /// __main_disconnect.
        /// </summary>
        private string __main_ibtnconnect_click() {
            // Records how far the connect got, so the catch block can name the step that failed.
            int stage = 0;
            try {
                if (LCompareEqual(var__main_serialportconnected, "false")) {
                    stage = 1;
                    // Parsing the COM and baud combo text happens at stage 1, so non-numeric text
                    // there is reported as a serial port failure.
                    htControls.Remove("__main_serial");
                    __main_serial = new Serial.Serial((int)double.Parse(__settings_cbxcom.Text, cul), (int)double.Parse(__settings_cbxbaud.Text, cul), "N", 8, 1f);
                    RegisterObject("__main_serial", __main_serial);
                    __main_serial.PortOpen = true;
                    stage = 2;
                    htControls.Remove("__main_gps");
                    __main_gps = new DecodeGPS.GPS();
                    RegisterObject("__main_gps", __main_gps);
                    // Decoded fixes raise GPSDecoded, which is routed through CEnhancedObject.
                    __main_gps.GPSDecoded += new EventHandler(CEnhancedObject.MetapelEruim);
                    stage = 3;
                    // The refresh text is in seconds and becomes the timer interval times 1000.
                    // For example, "0.5" gives 500 and "2" gives 2000.
                    __main_timer1.Interval = (int)(double.Parse(__settings_cbxrefresh.Text, cul) * 1000d);
                    __main_timer1.Enabled = true;
                    var__main_serialportconnected = "true";
                    __main_ibtnconnect.Text = "Disconnect";
                    __main_imggpson.Visible = true;
                    __main_imggpsoff.Visible = false;
                    var__main_lat = "0.000000";
                    var__main_long = "0.000000";
                    // Backlight index 0 ("Full") keeps the light on while connected.
                    // __main_disconnect restores the normal setting.
                    if (__settings_cbxbacklight.SelectedIndex == 0) {
                        __main_hw.BackLightOn();
                    }
                } else {
                    __main_disconnect();
                }
            } catch (Exception ex) {
                // Stage 0 means the failure came before any connect step, for example in the
                // disconnect branch, so it goes to the general error dialog.
                if (stage == 0) {
                    ShowError(ex, "__main_ibtnconnect_click");
                    return "";
                }
                // For stages 1 to 3, a specific warning is shown and the half-made connection is
                // undone through __main_disconnect.
                lastError = ex;
                try {
                    if (stage == 1) {
                        ShowWarning("Could not Connect to Serial Port " + __settings_cbxcom.Text + ".");
                    } else if (stage == 2) {
                        ShowWarning("Could not Connect to GPS.");
                    } else {
                        ShowWarning("Could not Connect. Unspecified error.");
                    }
                    __main_disconnect();
                } catch (Exception inner) {
                    ShowError(inner, "__main_ibtnconnect_click");
                }
            }
            return "";
        }
        /// <summary>
        /// Saves before closing, so a write failure is reported while page 1 is still on its way
        /// out.
        /// </summary>
        private string __settings_mnuok_click() {
            try {
                __settings_writesettings();
                __settings_frmsettings.close();
            } catch (Exception ex) {
                ShowError(ex, "__settings_mnuok_click");
            }
            return "";
        }
        /// <summary>
        /// Asks before exiting and adds a warning line when the GPS is still connected. Closing the
        /// main form runs its close sub, which disconnects first.
        /// </summary>
        private string __main_mnuexit_click() {
            try {
                string question = "Exit Application ?";
                if (LCompareEqual(var__main_serialportconnected, "true")) {
                    question = "GPS is Connected.\r\n" + question;
                }
                if (!AskYesNo(question)) {
                    return "";
                }
                if (mainForm != null) {
                    mainForm.Close();
                } else {
                    CloseProgram();
                }
            } catch (Exception ex) {
                ShowError(ex, "__main_mnuexit_click");
            }
            return "";
        }
        /// <summary>
        /// Needs a live connection and a fix that has replaced the "0.000000" placeholder. Unlike
        /// the other share buttons, it does not check the satellite count.
        /// </summary>
        private string __main_ibtnclipboard_click() {
            try {
                if (LCompareEqual(var__main_serialportconnected, "true") && !LCompareEqual(var__main_lat, "0.000000")) {
                    string message = __main_createmessage("0");
                    __main_hw.SetClipboardData(message);
                    MessageBox.Show("Data copied to clipboard", "Clipboard", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                }
            } catch (Exception ex) {
                ShowError(ex, "__main_ibtnclipboard_click");
            }
            return "";
        }
        private string __main_mnuabout_click() {
            try {
                __about_frmabout.show();
            } catch (Exception ex) {
                ShowError(ex, "__main_mnuabout_click");
            }
            return "";
        }
        /// <summary>
        /// When the GPS is connected, the connect sub is called while in its connected state, so it
        /// runs the disconnect branch and closes the port before the form goes.
        /// </summary>
        private string __main_frmmain_close() {
            try {
                if (LCompareEqual(var__main_serialportconnected, "true")) {
                    __main_ibtnconnect_click();
                }
            } catch (Exception ex) {
                ShowError(ex, "__main_frmmain_close");
            }
            return "";
        }
        /// <summary>
        /// Formats the decoder's position to six decimals and adds a hemisphere letter by sign. For
        /// example, -33.8688 is shown as "-33.868800 S", and the minus sign is kept.
        /// </summary>
        private string __main_gps_gpsdecoded() {
            try {
                var__main_lat = __main_latlongtostr(__main_gps.DecimalLatitude.ToString(cul));
                var__main_long = __main_latlongtostr(__main_gps.DecimalLongitude.ToString(cul));
                // An empty satellite count becomes "0", so the label never shows blank text.
                var__main_numofsat = __main_tonumber(__main_gps.NumberOfSatellites);
                // Zero counts as north or east, because the test is >= 0.
                if (ParseNumber(var__main_lat) >= 0d) {
                    __main_lbllatitudev.Text = var__main_lat + " N";
                } else {
                    __main_lbllatitudev.Text = var__main_lat + " S";
                }
                if (ParseNumber(var__main_long) >= 0d) {
                    __main_lbllongitudev.Text = var__main_long + " E";
                } else {
                    __main_lbllongitudev.Text = var__main_long + " W";
                }
                __main_lblsatellitesv.Text = var__main_numofsat;
            } catch (Exception ex) {
                ShowError(ex, "__main_gps_gpsdecoded");
            }
            return "";
        }
        /// <summary>
        /// Copies the selected cell into the recipient text box whenever the selection moves. The
        /// row arrives as text and is parsed with ParseNumber.
        /// </summary>
        private string __settings_tblcontacts_selectionchanged(string var__settings_colname, string var__settings_row) {
            try {
                if (__settings_tblcontacts.dataTable.DefaultView.Count > 0) {
                    if (__settings_tblcontacts.CurrentCell.RowNumber > -1) {
                        __settings_tbxchoosecontact.Text = (string)__settings_tblcontacts.GetCell(var__settings_colname, (int)ParseNumber(var__settings_row), true);
                    }
                }
            } catch (Exception ex) {
                ShowError(ex, "__settings_tblcontacts_selectionchanged");
            }
            return "";
        }
        /// <summary>
        /// Overwrites the settings file with one key=value line per setting under a [Settings]
        /// header. The keys match the lower-cased names that __settings_readsettings looks for.
        /// </summary>
        private string __settings_writesettings() {
            try {
                // Path.Combine returns its second argument when that argument is rooted, so with a
                // rooted b4pdir the file is b4pdir plus \Settings.txt. The false argument
                // overwrites instead of appending.
                htStreams.Add("_settings_f1", new CStreamWriter(Path.Combine(b4pdir, b4pdir + "\\Settings.txt"), false, Encoding.UTF8));
                StreamWriter writer = (StreamWriter)htStreams["_settings_f1"];
                writer.WriteLine("[Settings]");
                writer.WriteLine("COM=" + __settings_cbxcom.Text);
                writer.WriteLine("Baud=" + __settings_cbxbaud.Text);
                writer.WriteLine("Refresh=" + __settings_cbxrefresh.Text);
                writer.WriteLine("Link Type=" + __settings_cbxlinktype.Text);
                writer.WriteLine("Backlight=" + __settings_cbxbacklight.Text);
                writer.WriteLine("Date Format=" + __settings_cbxdateformat.Text);
                writer.WriteLine("Time Format=" + __settings_cbxtimeformat.Text);
                writer.WriteLine("Mail Application=" + __settings_cbxmailapp.Text);
                writer.WriteLine("Pocket Outlook Account=" + __settings_cbxpoaccounts.Text);
                writer.WriteLine("FlexMail Account=" + __settings_cbxflexmaccounts.Text);
                writer.WriteLine("Mail Recipient=" + __settings_tbxrecipient.Text);
                // Closing through CloseStream also frees the "_settings_f1" key for the next save
                // or read.
                CloseStream("_settings_f1");
                return "";
            } catch (Exception ex) {
                // The catch closes the stream as well, so a half-written save does not leave the
                // key taken and make every later save fail on Add.
                lastError = ex;
                CloseStream("_settings_f1");
                return ShowFailure("Could not Write Settings.", "__settings_writesettings");
            }
        }
        private string __about_mnuok_click() {
            try {
                __about_frmabout.close();
            } catch (Exception ex) {
                ShowError(ex, "__about_mnuok_click");
            }
            return "";
        }
        private string __settings_ibtnarrowleft1_click() {
            try {
                __settings_frmsettings1.close();
            } catch (Exception ex) {
                ShowError(ex, "__settings_ibtnarrowleft1_click");
            }
            return "";
        }
        /// <summary>
        /// Sends only with a live connection, a real fix, and a satellite count that is numeric and
        /// above 0. The message uses mode "0" and opens the system messaging program with an empty
        /// recipient.
        /// </summary>
        private string __main_ibtnsms_click() {
            try {
                if (LCompareEqual(var__main_serialportconnected, "true") && !LCompareEqual(var__main_lat, "0.000000") && this.Other.IsNumber(var__main_numofsat).ToLower(cul) == "true") {
                    if (ParseNumber(var__main_numofsat) > 0d) {
                        string message = __main_createmessage("0");
                        if (AskYesNo("Send SMS ?")) {
                            // The message is placed inside double quotes in the command line as it
                            // is, with no escaping.
                            string arguments = "-service \"SMS\" -to \"\" -body \"" + message + "\"";
                            this.Other.Shell("\\windows\\tmail.exe", arguments);
                        }
                    }
                }
                return "";
            } catch (Exception ex) {
                lastError = ex;
                return ShowFailure("Could not create SMS.", "__main_ibtnsms_click");
            }
        }
        /// <summary>
        /// Runs once: it hides the splash and then disables its own timer.
        /// </summary>
        private string __main_timer2_tick() {
            try {
                __main_imgsplash.Visible = false;
                __main_timer2.Enabled = false;
            } catch (Exception ex) {
                ShowError(ex, "__main_timer2_tick");
            }
            return "";
        }
        /// <summary>
        /// Page 2's Cancel closes page 2, then runs page 1's Cancel, which reloads the saved
        /// settings and closes page 1.
        /// </summary>
        private string __settings_mnucancel1_click() {
            try {
                __settings_frmsettings1.close();
                __settings_mnucancel_click();
            } catch (Exception ex) {
                ShowError(ex, "__settings_mnucancel1_click");
            }
            return "";
        }
        /// <summary>
        /// Strips only space characters from both ends, not tabs or other whitespace. For example,
        /// "  a b  " gives "a b", and an all-space string gives "".
        /// </summary>
        private string __settings_trim(string var__settings_s) {
            try {
                while (var__settings_s.Length > 0 && var__settings_s[0] == ' ') {
                    var__settings_s = var__settings_s.Remove(0, 1);
                }
                while (var__settings_s.Length > 0 && var__settings_s[var__settings_s.Length - 1] == ' ') {
                    var__settings_s = var__settings_s.Remove(var__settings_s.Length - 1, 1);
                }
                return var__settings_s;
            } catch (Exception ex) {
                ShowError(ex, "__settings_trim");
                return "";
            }
        }
        /// <summary>
        /// Applies each key=value line of the settings file to its control. When the file is
        /// missing, it selects defaults and writes them out. In every successful case it ends by
        /// forcing the refresh combo to its first item.
        /// </summary>
        private string __settings_readsettings() {
            try {
                // Uses the same path rule as __settings_writesettings, so reads and writes hit the
                // same file.
                string settingsPath = Path.Combine(b4pdir, b4pdir + "\\Settings.txt");
                if (File.Exists(settingsPath)) {
                    htStreams.Add("_settings_f1", new CStreamReader(settingsPath, Encoding.UTF8));
                    StreamReader reader = (StreamReader)htStreams["_settings_f1"];
                    // A null from ReadLine is turned into the "@eof@" marker that ends the loop. A
                    // line that literally reads "@eof@" would also end it.
                    string line = reader.ReadLine();
                    if (line == null) {
                        line = "@eof@";
                    }
                    while (!LCompareEqual(line, "@eof@")) {
                        int separator = line.IndexOf("=", 0);
                        // Lines without "=", such as the [Settings] header, are skipped.
                        if (separator != -1) {
                            // Keys are lower-cased, so matching ignores case. The value is
                            // everything after the first "=", so a value may itself contain "=".
                            string key = this.Other.SubString(line, 0, separator).ToLower(cul);
                            string value = this.Other.SubString(line, separator + 1, line.Length - separator - 1);
                            if (key == "com") {
                                __settings_cbxcom.Text = value;
                            }
                            if (key == "baud") {
                                __settings_cbxbaud.Text = value;
                            }
                            if (key == "refresh") {
                                __settings_cbxrefresh.Text = value;
                            }
                            if (key == "link type") {
                                __settings_cbxlinktype.Text = value;
                            }
                            // The words on and off are mapped to the combo's items Full and Dim.
                            // Other values go in unchanged.
                            if (key == "backlight") {
                                if (value.ToLower(cul) == "on") {
                                    value = "Full";
                                } else if (value.ToLower(cul) == "off") {
                                    value = "Dim";
                                }
                                __settings_cbxbacklight.Text = value;
                            }
                            if (key == "date format") {
                                __settings_cbxdateformat.Text = value;
                            }
                            if (key == "time format") {
                                __settings_cbxtimeformat.Text = value;
                            }
                            if (key == "mail application") {
                                __settings_cbxmailapp.Text = value;
                            }
                            // A saved account is applied only when the combo was filled by
                            // __settings_getmailaccounts, so that list has to be loaded first.
                            if (key == "pocket outlook account" && __settings_cbxpoaccounts.Items.Count > 0) {
                                __settings_cbxpoaccounts.Text = value;
                            }
                            if (key == "flexmail account" && __settings_cbxflexmaccounts.Items.Count > 0) {
                                __settings_cbxflexmaccounts.Text = value;
                            }
                            if (key == "mail recipient") {
                                __settings_tbxrecipient.Text = value;
                            }
                        }
                        line = reader.ReadLine();
                        if (line == null) {
                            line = "@eof@";
                        }
                    }
                    CloseStream("_settings_f1");
                } else {
                    // Defaults by item position: COM "4", baud "4800", refresh "0.5", link type
                    // "Both", backlight "Full", the first date and time formats, and the first
                    // mail application.
                    __settings_cbxcom.SelectedIndex = 3;
                    __settings_cbxbaud.SelectedIndex = 0;
                    __settings_cbxrefresh.SelectedIndex = 0;
                    __settings_cbxlinktype.SelectedIndex = 2;
                    __settings_cbxbacklight.SelectedIndex = 0;
                    __settings_cbxdateformat.SelectedIndex = 0;
                    __settings_cbxtimeformat.SelectedIndex = 0;
                    __settings_cbxmailapp.SelectedIndex = 0;
                    // The defaults are written at once, so the next start finds a settings file.
                    __settings_writesettings();
                }
                // Whatever was read, the refresh combo ends on its first item, "0.5", which the
                // connect sub turns into a 500 interval.
                __settings_cbxrefresh.SelectedIndex = 0;
                return "";
            } catch (Exception ex) {
                lastError = ex;
                return ShowFailure("Could not Read Settings.", "__settings_readsettings");
            }
        }
        /// <summary>
        /// Shares the SMS guards. It builds the mode "1" message into var__main_mailmsg, checks
        /// that the chosen mail program has what it needs, and opens the contact form in send mode.
        /// The mail is actually sent later, from that form's OK.
        /// </summary>
        private string __main_ibtnmail_click() {
            try {
                if (LCompareEqual(var__main_serialportconnected, "true") && !LCompareEqual(var__main_lat, "0.000000") && this.Other.IsNumber(var__main_numofsat).ToLower(cul) == "true") {
                    if (ParseNumber(var__main_numofsat) > 0d) {
                        // The message is kept in a field because it is read later by
                        // __main_sendmail, after the user has picked recipients.
                        var__main_mailmsg = __main_createmessage("1");
                        if (AskYesNo("Send Email ?")) {
                            // Index 0 uses the mail library and needs an account. Index 1 runs an
                            // external program and needs its path, the file on disk and an
                            // account.
                            int mailApp = __settings_cbxmailapp.SelectedIndex;
                            if (mailApp == 0) {
                                if (__settings_cbxpoaccounts.Text == "") {
                                    ShowWarning("No Account specified.");
                                } else {
                                    __settings_choosecontactremotecalled();
                                }
                            } else if (mailApp == 1) {
                                // An empty path and a missing file give the same warning. When the
                                // stored path is rooted, Path.Combine returns it unchanged.
                                if (__settings_getflexmailapppath() == "") {
                                    ShowWarning("FlexMail Not Found.");
                                } else if (!File.Exists(Path.Combine(b4pdir, __settings_getflexmailapppath()))) {
                                    ShowWarning("FlexMail Not Found.");
                                } else if (__settings_cbxflexmaccounts.Text == "") {
                                    ShowWarning("No Account specified.");
                                } else {
                                    __settings_choosecontactremotecalled();
                                }
                            }
                        }
                    }
                }
                return "";
            } catch (Exception ex) {
                lastError = ex;
                return ShowFailure("Could not create Email.", "__main_ibtnmail_click");
            }
        }
        /// <summary>
        /// Mode "0" hides the recipient text box and lets the table start higher. Any other mode
        /// shows the text box above the table. In both modes the table fills down to 18 pixels
        /// above the bottom of the form.
        /// </summary>
        private string __settings_choosecontactsformvisibility(string var__settings_mode) {
            try {
                if (LCompareEqual(var__settings_mode, "0")) {
                    __settings_lblchoosecontact.Top = 10;
                    __settings_tblcontacts.Top = 30;
                    // On a 268-pixel form this gives 268 - 30 - 18 = 220. Mode "1" below gives 268
                    // - 75 - 18 = 175.
                    __settings_tblcontacts.Height = FormHeight() - __settings_tblcontacts.Top - 18;
                    __settings_lblchoosecontact1.Visible = false;
                    __settings_tbxchoosecontact.Visible = false;
                } else {
                    // Only the left edge of this label moves. Its top stays at the designer value,
                    // above the text box at 30.
                    __settings_lblchoosecontact1.Left = 10;
                    __settings_tbxchoosecontact.Top = 30;
                    __settings_lblchoosecontact.Top = 55;
                    __settings_tblcontacts.Top = 75;
                    __settings_lblchoosecontact1.Visible = true;
                    __settings_tbxchoosecontact.Visible = true;
                    __settings_tblcontacts.Height = FormHeight() - __settings_tblcontacts.Top - 18;
                }
            } catch (Exception ex) {
                ShowError(ex, "__settings_choosecontactsformvisibility");
            }
            return "";
        }
        /// <summary>
        /// Switches the contact form to send mode and prefills the editable recipient box from the
        /// saved recipient setting, then shows the form.
        /// </summary>
        private string __settings_choosecontactremotecalled() {
            try {
                var__settings_choosecontactmode = "1";
                __settings_choosecontactsformvisibility(var__settings_choosecontactmode);
                __settings_tbxchoosecontact.Text = __settings_tbxrecipient.Text;
                __settings_frmchoosecontact.show();
            } catch (Exception ex) {
                ShowError(ex, "__settings_choosecontactremotecalled");
            }
            return "";
        }
        /// <summary>
        /// Sends the cached message through the chosen mail program. Before sending, the user's
        /// date and time format texts are converted into .NET format strings and stored in the
        /// shared dateFormat and timeFormat fields.
        /// </summary>
        private string __main_sendmail() {
            try {
                int mailApp = __settings_cbxmailapp.SelectedIndex;
                if (mailApp == 0) {
                    // Lower-casing followed by m to M turns the month letters into .NET's month
                    // specifier. For example, "dd/mm/yyyy" becomes "dd/MM/yyyy".
                    dateFormat = __settings_cbxdateformat.Text.ToLower(cul).Replace("m", "M");
                    // Only uppercase M, S and T are lowered, and H is kept. So "HH:mm:ss" stays as
                    // it is, and "hh:mm:ss tt" is unchanged as well.
                    timeFormat = __settings_cbxtimeformat.Text.Replace("M", "m").Replace("S", "s").Replace("T", "t");
                    htControls.Remove("__main_message");
                    __main_message = new Email.Message();
                    RegisterObject("__main_message", __main_message);
                    // With an empty recipient box, no To address is added and the mail is created
                    // without one.
                    if (__settings_tbxchoosecontact.Text != "") {
                        __main_message.AddTo(__settings_tbxchoosecontact.Text);
                    }
                    __main_message.Subject = "GPS Location";
                    __main_message.BodyText = "GPS Location. " + DateTime.Now.ToString(dateFormat, cul) + "  " + DateTime.Now.ToString(timeFormat, cul) + "\r\n\r\n" + var__main_mailmsg;
                    htControls.Remove("__main_emailsender");
                    __main_emailsender = new Email.EmailSender();
                    RegisterObject("__main_emailsender", __main_emailsender);
                    // The main form is passed by name through CEnhancedObject, along with the
                    // account from the settings and the message value.
                    __main_emailsender.Send(CEnhancedObject.GetControlStringOrRef("main", "frmMain"), __settings_cbxpoaccounts.Text, __main_message.Value);
                    // The messaging program is started afterwards so the user can see the new mail
                    // in the outbox.
                    this.Other.Shell("\\windows\\tmail.exe", "-service");
                    MessageBox.Show("A New mail is created in the outbox of pocket outlook.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                } else if (mailApp == 1) {
                    // Double quotes are removed from the recipients and from the account name,
                    // because both are wrapped in quotes on the command line.
                    __settings_tbxchoosecontact.Text = __settings_tbxchoosecontact.Text.Replace("\"", "");
                    dateFormat = __settings_cbxdateformat.Text.ToLower(cul).Replace("m", "M");
                    timeFormat = __settings_cbxtimeformat.Text.Replace("M", "m").Replace("S", "s").Replace("T", "t");
                    // The body, with a time stamp and the cached message, is placed inside quotes
                    // without escaping, and the whole string goes to the program path from the
                    // settings.
                    string arguments = "-new -service \"" + __settings_cbxflexmaccounts.Text.Replace("\"", "") + "\"";
                    arguments = arguments + " -to \"" + __settings_tbxchoosecontact.Text + "\"";
                    arguments = arguments + " -subject \"GPS Location\"";
                    arguments = arguments + " -body \"GPS Location. " + DateTime.Now.ToString(dateFormat, cul) + "  " + DateTime.Now.ToString(timeFormat, cul) + "\r\n\r\n" + var__main_mailmsg + "\"";
                    this.Other.Shell(__settings_getflexmailapppath(), arguments);
                }
            } catch (Exception ex) {
                ShowError(ex, "__main_sendmail");
            }
            return "";
        }
        /// <summary>
        /// Maps empty text to "0" and returns any other text unchanged.
        /// </summary>
        private string __main_tonumber(string var__main_s) {
            if (LCompareEqual(var__main_s, "")) {
                var__main_s = "0";
            }
            return var__main_s;
        }
        /// <summary>
        /// Shares the SMS guards, then writes a note file in \My Documents named from the current
        /// time and opens it in the notes program.
        /// </summary>
        private string __main_ibtnnotes_click() {
            try {
                if (LCompareEqual(var__main_serialportconnected, "true") && !LCompareEqual(var__main_lat, "0.000000") && this.Other.IsNumber(var__main_numofsat).ToLower(cul) == "true") {
                    if (ParseNumber(var__main_numofsat) > 0d) {
                        string message = __main_createmessage("0");
                        if (AskYesNo("Create Note ?")) {
                            // Fixed formats are used for the file name, with dashes instead of
                            // colons. The name therefore looks like
                            // GPSLocation_<yyyy-MM-dd>_<HH-mm-ss>.pwi.
                            dateFormat = "yyyy-MM-dd";
                            timeFormat = "HH-mm-ss";
                            string fileName = "GPSLocation_" + DateTime.Now.ToString(dateFormat, cul) + "_" + DateTime.Now.ToString(timeFormat, cul) + ".pwi";
                            // The user's formats are restored for the header line and then remain
                            // in the shared fields.
                            dateFormat = __settings_cbxdateformat.Text.ToLower(cul).Replace("m", "M");
                            timeFormat = __settings_cbxtimeformat.Text.Replace("M", "m").Replace("S", "s").Replace("T", "t");
                            string header = "Date: " + DateTime.Now.ToString(dateFormat, cul) + " " + DateTime.Now.ToString(timeFormat, cul);
                            // The second argument is rooted, so Path.Combine returns "\My
                            // Documents\<name>" and b4pdir plays no part.
                            htStreams.Add("_main_f1", new CStreamWriter(Path.Combine(b4pdir, "\\My Documents\\" + fileName), false, Encoding.ASCII));
                            StreamWriter writer = (StreamWriter)htStreams["_main_f1"];
                            writer.WriteLine(header);
                            writer.WriteLine("");
                            writer.WriteLine(message);
                            CloseStream("_main_f1");
                            // The notes program receives the same rooted path that was just
                            // written.
                            this.Other.Shell("\\windows\\notes.exe", "\\My Documents\\" + fileName);
                        }
                    }
                }
                return "";
            } catch (Exception ex) {
                lastError = ex;
                CloseStream("_main_f1");
                return ShowFailure("Could not create Note.", "__main_ibtnnotes_click");
            }
        }
        /// <summary>
        /// Each tick passes any waiting serial input to the decoder and keeps the device awake.
        /// Errors are only stored in lastError, so a failing poll does not raise a dialog on every
        /// interval.
        /// </summary>
        private string __main_timer1_tick() {
            try {
                if (__main_serial.InBufferCount > 0) {
                    __main_gps.GPSStream(__main_serial.InputString());
                }
                __main_hw.KeepAlive();
            } catch (Exception ex) {
                lastError = ex;
            }
            return "";
        }
        /// <summary>
        /// Normalizes a coordinate string to exactly six decimals by truncating, not rounding, and
        /// by padding with zeros. For example, "12.3456789" gives "12.345678", "5" gives "5.000000"
        /// and "" gives "0.000000".
        /// </summary>
        private string __main_latlongtostr(string var__main_s) {
            try {
                if (LCompareEqual(var__main_s, "")) {
                    var__main_s = "0";
                }
                // A missing decimal point is added first, so the length checks below always have a
                // point to measure from.
                if (var__main_s.IndexOf(".", 0) == -1) {
                    var__main_s += ".";
                }
                // Points just past the decimal point, so the length minus this index is the
                // current number of decimals.
                int decimalsStart = var__main_s.IndexOf(".", 0) + 1;
                if (var__main_s.Length - decimalsStart > 6) {
                    var__main_s = this.Other.SubString(var__main_s, 0, decimalsStart + 6);
                }
                while (var__main_s.Length - (var__main_s.IndexOf(".", 0) + 1) < 6) {
                    var__main_s += "0";
                }
                return var__main_s;
            } catch (Exception ex) {
                ShowError(ex, "__main_latlongtostr");
                return "";
            }
        }
        /// <summary>
        /// In mode "0", the selected row becomes the recipient setting. In mode "1", the typed
        /// recipients are cleaned and checked, and the mail is sent. Either way the form ends back
        /// in mode "0".
        /// </summary>
        private string __settings_mnuchoosecontactok_click() {
            try {
                if (LCompareEqual(var__settings_choosecontactmode, "0") && __settings_tblcontacts.dataTable.DefaultView.Count > 0) {
                    if (__settings_tblcontacts.CurrentCell.RowNumber > -1) {
                        __settings_tbxrecipient.Text = (string)__settings_tblcontacts.GetCell("Contacts", __settings_tblcontacts.CurrentCell.RowNumber, true);
                    }
                }
                if (LCompareEqual(var__settings_choosecontactmode, "1")) {
                    __settings_parse_mailaddress();
                    // When no address survives cleaning, the form stays open with focus in the
                    // box, and the mode is not reset.
                    if (__settings_tbxchoosecontact.Text.IndexOf("@", 0) == -1) {
                        ShowWarning("Not a valid email address!");
                        __settings_tbxchoosecontact.Focus();
                        return "";
                    }
                }
                // The form is closed before sending, so the send step's own dialogs appear over
                // the main screen.
                __settings_frmchoosecontact.close();
                if (LCompareEqual(var__settings_choosecontactmode, "1")) {
                    __main_sendmail();
                }
                var__settings_choosecontactmode = "0";
                __settings_choosecontactsformvisibility(var__settings_choosecontactmode);
            } catch (Exception ex) {
                ShowError(ex, "__settings_mnuchoosecontactok_click");
            }
            return "";
        }
        /// <summary>
        /// Creates a form, paints its background once on its graphics surface, wires its events and
        /// registers it by name. A duplicate name makes htControls.Add throw.
        /// </summary>
        private CEnhancedForm CreateForm(string name, string text, int backColor) {
            CEnhancedForm form = new CEnhancedForm(this);
            form.name = name;
            form.Text = text;
            form.BackColor = Color.FromArgb(backColor);
            form.graphics.FillRectangle(new SolidBrush(form.BackColor), 0, 0, form.Width, form.Height);
            form.AddEvents();
            htControls.Add(name, form);
            return form;
        }
        /// <summary>
        /// Builds a label, adds it to the given parent, and registers it by name. The parent must
        /// already exist.
        /// </summary>
        private CEnhancedLabel CreateLabel(Control parent, string name, int left, int top, int width, int height, string text, int backColor, int foreColor, bool visible, float fontSize) {
            CEnhancedLabel label = new CEnhancedLabel(this);
            label.name = name;
            label.Left = left;
            label.Top = top;
            label.Width = width;
            label.Height = height;
            label.Text = text;
            label.BackColor = Color.FromArgb(backColor);
            label.ForeColor = Color.FromArgb(foreColor);
            label.Enabled = true;
            label.Visible = visible;
            label.Font = new Font(label.Font.Name, fontSize, label.Font.Style);
            parent.Controls.Add(label);
            htControls.Add(name, label);
            return label;
        }
        /// <summary>
        /// Builds an editable combo with a fixed height of 22 and a 9-point font. The items are
        /// added in the given order, so SelectedIndex values elsewhere refer to that order, for
        /// example link type 0 "Google link".
        /// </summary>
        private CEnhancedCombo CreateCombo(Control parent, string name, int left, int top, int width, bool enabled, bool visible, params string[] items) {
            CEnhancedCombo combo = new CEnhancedCombo(this);
            combo.name = name;
            combo.Left = left;
            combo.Top = top;
            combo.Width = width;
            combo.Height = 22;
            combo.Text = "";
            combo.BackColor = Color.FromArgb(-1);
            combo.ForeColor = Color.FromArgb(-16777216);
            combo.Enabled = enabled;
            combo.Visible = visible;
            combo.Font = new Font(combo.Font.Name, 9f, combo.Font.Style);
            foreach (string item in items) {
                combo.Items.Add(item);
            }
            parent.Controls.Add(combo);
            htControls.Add(name, combo);
            combo.AddEvents();
            return combo;
        }
        /// <summary>
        /// Builds a single-line text box that starts empty, then adds it to the parent and
        /// registers it.
        /// </summary>
        private CEnhancedTextBox CreateTextBox(Control parent, string name, int left, int top, int width, int height, bool visible, float fontSize) {
            CEnhancedTextBox textBox = new CEnhancedTextBox(this);
            textBox.name = name;
            textBox.Left = left;
            textBox.Top = top;
            textBox.Width = width;
            textBox.Height = height;
            textBox.Text = "";
            textBox.BackColor = Color.FromArgb(-1);
            textBox.ForeColor = Color.FromArgb(-16777216);
            textBox.Enabled = true;
            textBox.Visible = visible;
            textBox.Font = new Font(textBox.Font.Name, fontSize, textBox.Font.Style);
            textBox.multiline = false;
            textBox.AddEvents();
            parent.Controls.Add(textBox);
            htControls.Add(name, textBox);
            return textBox;
        }
        /// <summary>
        /// Builds a visible, enabled panel. The settings pages use 2-pixel-high panels as separator
        /// lines.
        /// </summary>
        private CEnhancedPanel CreatePanel(Control parent, string name, int left, int top, int width, int height, int backColor) {
            CEnhancedPanel panel = new CEnhancedPanel(this);
            panel.name = name;
            panel.Left = left;
            panel.Top = top;
            panel.Width = width;
            panel.Height = height;
            panel.BackColor = Color.FromArgb(backColor);
            panel.Enabled = true;
            panel.Visible = true;
            panel.AddEvents();
            parent.Controls.Add(panel);
            htControls.Add(name, panel);
            return panel;
        }
        /// <summary>
        /// Loads a named embedded image through Other and stretches it to the control's size.
        /// </summary>
        private CEnhancedImage CreateImage(Control parent, string name, int left, int top, int width, int height, string resource) {
            CEnhancedImage image = new CEnhancedImage(this);
            image.name = name;
            image.Left = left;
            image.Top = top;
            image.Width = width;
            image.Height = height;
            image.BackColor = Color.FromArgb(-657956);
            image.Enabled = true;
            image.Visible = true;
            image.MyImageMode = "cStretchImage";
            image.MyBitmap = this.Other.GetBitmapFromResource(resource);
            image.AddEvents();
            parent.Controls.Add(image);
            htControls.Add(name, image);
            return image;
        }
        /// <summary>
        /// Builds a transparent image button with a stretched embedded image and the given caption.
        /// </summary>
        private CEnhancedImageButton CreateImageButton(Control parent, string name, int left, int top, int width, int height, string text, int backColor, string resource) {
            CEnhancedImageButton button = new CEnhancedImageButton(this);
            button.name = name;
            button.Left = left;
            button.Top = top;
            button.Width = width;
            button.Height = height;
            button.Text = text;
            button.BackColor = Color.FromArgb(backColor);
            button.ForeColor = Color.FromArgb(-16777216);
            button.imageMode = "cStretchImage";
            button.Transparent = true;
            button.Enabled = true;
            button.Visible = true;
            button.MyBitmap = this.Other.GetBitmapFromResource(resource);
            button.Font = new Font(button.Font.Name, 9f, button.Font.Style);
            button.AddEvents();
            parent.Controls.Add(button);
            htControls.Add(name, button);
            return button;
        }
        /// <summary>
        /// The owner is passed by name. Every call in initialize names a form or menu created
        /// earlier, as the settings and about items do with the Menu entry.
        /// </summary>
        private CEnhancedMenu CreateMenu(string name, string text, string owner) {
            CEnhancedMenu menu = new CEnhancedMenu(this);
            menu.name = name;
            menu.Text = text;
            menu.Enabled = true;
            menu.Checked = false;
            menu.AddToObject(owner);
            menu.AddEvents();
            htControls.Add(name, menu);
            return menu;
        }
        /// <summary>
        /// Timers are created disabled, so nothing ticks until a sub enables them.
        /// </summary>
        private CEnhancedTimer CreateTimer(string name, int interval) {
            CEnhancedTimer timer = new CEnhancedTimer(this);
            timer.name = name;
            timer.Enabled = false;
            timer.Interval = interval;
            timer.AddEvents();
            htControls.Add(name, timer);
            return timer;
        }
        /// <summary>
        /// First maps every sub name to its delegate, then builds the about form, the two settings
        /// pages, the contact form and the main form, each with its children and menus.
        /// </summary>
        private void initialize() {
            // Each key repeats its method's name. The delegate type follows the argument count:
            // del0 takes none, del1 one and del2 two. Event subs combine a control name with an
            // event name, as __main_timer1 with _tick.
            htSubs.Add("__settings_mnuchoosecontactok_click", new b4p.del0(__settings_mnuchoosecontactok_click));
            htSubs.Add("__main_latlongtostr", new b4p.del1(__main_latlongtostr));
            htSubs.Add("__main_timer1_tick", new b4p.del0(__main_timer1_tick));
            htSubs.Add("__main_ibtnnotes_click", new b4p.del0(__main_ibtnnotes_click));
            htSubs.Add("__main_tonumber", new b4p.del1(__main_tonumber));
            htSubs.Add("__main_sendmail", new b4p.del0(__main_sendmail));
            htSubs.Add("__settings_choosecontactremotecalled", new b4p.del0(__settings_choosecontactremotecalled));
            htSubs.Add("__settings_choosecontactsformvisibility", new b4p.del1(__settings_choosecontactsformvisibility));
            htSubs.Add("__main_ibtnmail_click", new b4p.del0(__main_ibtnmail_click));
            htSubs.Add("__settings_readsettings", new b4p.del0(__settings_readsettings));
            htSubs.Add("__settings_trim", new b4p.del1(__settings_trim));
            htSubs.Add("__settings_mnucancel1_click", new b4p.del0(__settings_mnucancel1_click));
            htSubs.Add("__main_timer2_tick", new b4p.del0(__main_timer2_tick));
            htSubs.Add("__main_ibtnsms_click", new b4p.del0(__main_ibtnsms_click));
            htSubs.Add("__settings_ibtnarrowleft1_click", new b4p.del0(__settings_ibtnarrowleft1_click));
            htSubs.Add("__about_mnuok_click", new b4p.del0(__about_mnuok_click));
            htSubs.Add("__settings_writesettings", new b4p.del0(__settings_writesettings));
            htSubs.Add("__settings_tblcontacts_selectionchanged", new b4p.del2(__settings_tblcontacts_selectionchanged));
            htSubs.Add("__main_gps_gpsdecoded", new b4p.del0(__main_gps_gpsdecoded));
            htSubs.Add("__main_frmmain_close", new b4p.del0(__main_frmmain_close));
            htSubs.Add("__main_mnuabout_click", new b4p.del0(__main_mnuabout_click));
            htSubs.Add("__main_ibtnclipboard_click", new b4p.del0(__main_ibtnclipboard_click));
            htSubs.Add("__main_mnuexit_click", new b4p.del0(__main_mnuexit_click));
            htSubs.Add("__settings_mnuok_click", new b4p.del0(__settings_mnuok_click));
            htSubs.Add("__main_ibtnconnect_click", new b4p.del0(__main_ibtnconnect_click));
            htSubs.Add("__settings_getflexmailapppath", new b4p.del0(__settings_getflexmailapppath));
            htSubs.Add("__main_mnusettings_click", new b4p.del0(__main_mnusettings_click));
            htSubs.Add("__settings_parse_mailaddress", new b4p.del0(__settings_parse_mailaddress));
            htSubs.Add("__settings_mnuok1_click", new b4p.del0(__settings_mnuok1_click));
            htSubs.Add("__settings_getmailaccounts", new b4p.del1(__settings_getmailaccounts));
            htSubs.Add("__settings_btnbrowse_click", new b4p.del0(__settings_btnbrowse_click));
            htSubs.Add("__main_app_start", new b4p.del0(__main_app_start));
            htSubs.Add("__settings_mnuchoosecontactcancel_click", new b4p.del0(__settings_mnuchoosecontactcancel_click));
            htSubs.Add("__main_disconnect", new b4p.del0(__main_disconnect));
            htSubs.Add("__settings_ibtnarrowright_click", new b4p.del0(__settings_ibtnarrowright_click));
            htSubs.Add("__settings_frmchoosecontact_show", new b4p.del0(__settings_frmchoosecontact_show));
            htSubs.Add("__settings_mnucancel_click", new b4p.del0(__settings_mnucancel_click));
            htSubs.Add("__settings_frmsettings_close", new b4p.del0(__settings_frmsettings_close));
            htSubs.Add("__main_createmessage", new b4p.del1(__main_createmessage));

            __about_frmabout = CreateForm("__about_frmabout", "mnuAbout", -2302756);
            __about_lbltester = CreateLabel(__about_frmabout, "__about_lbltester", 65, 245, 150, 20, "Credits: Alex Example (tester)", -2302756, -16777088, true, 8f);
            __about_lblby = CreateLabel(__about_frmabout, "__about_lblby", 85, 215, 80, 25, "by Jordan Example", -2302756, -16777216, true, 10f);
            __about_lblversion = CreateLabel(__about_frmabout, "__about_lblversion", 85, 190, 75, 20, "Version 1.0", -2302756, -16777216, true, 9f);
            __about_lblapp = CreateLabel(__about_frmabout, "__about_lblapp", 68, 165, 110, 22, "GPS Location", -2302756, -16777216, true, 12f);
            __about_imgabout = CreateImage(__about_frmabout, "__about_imgabout", 50, 20, 140, 140, "b4p.globe-sextant-128x128.jpg");
            __about_mnuok = CreateMenu("__about_mnuok", "Ok", "__about_frmabout");

            // Page 1 of the settings holds the serial port, refresh, link type, backlight and date
            // and time format controls.
            __settings_frmsettings = CreateForm("__settings_frmsettings", "Settings", -3552823);
            __settings_ibtnarrowright = CreateImageButton(__settings_frmsettings, "__settings_ibtnarrowright", 45, 225, 30, 30, "", -2830136, "b4p.arrow-right.jpg");
            __settings_ibtnarrowleft = CreateImageButton(__settings_frmsettings, "__settings_ibtnarrowleft", 10, 225, 30, 30, "", -2830136, "b4p.arrow-left.jpg");
            __settings_cbxtimeformat = CreateCombo(__settings_frmsettings, "__settings_cbxtimeformat", 95, 195, 110, true, true, "HH:mm:ss", "hh:mm:ss tt", "h:mm:ss tt");
            __settings_cbxdateformat = CreateCombo(__settings_frmsettings, "__settings_cbxdateformat", 95, 170, 110, true, true, "dd/mm/yyyy", "mm/dd/yyyy", "yyyy/mm/dd", "d/m/yyyy", "m/d/yyyy", "yyyy/m/d");
            __settings_lbltimeformat = CreateLabel(__settings_frmsettings, "__settings_lbltimeformat", 15, 192, 75, 20, "Time Format", -3552823, -16777216, true, 9f);
            __settings_lbldateformat = CreateLabel(__settings_frmsettings, "__settings_lbldateformat", 15, 170, 75, 20, "Date Format", -3552823, -16777216, true, 9f);
            __settings_panel4 = CreatePanel(__settings_frmsettings, "__settings_panel4", 0, 158, 240, 2, -8355712);
            __settings_lblpage1 = CreateLabel(__settings_frmsettings, "__settings_lblpage1", 175, 245, 60, 20, "Page 1/2", -3552823, -16777216, true, 9f);
            __settings_lblbacklight = CreateLabel(__settings_frmsettings, "__settings_lblbacklight", 15, 125, 55, 20, "Backlight", -3552823, -16777216, true, 9f);
            __settings_cbxbacklight = CreateCombo(__settings_frmsettings, "__settings_cbxbacklight", 75, 125, 55, true, true, "Full", "Dim");
            __settings_panel1 = CreatePanel(__settings_frmsettings, "__settings_panel1", 0, 88, 240, 2, -8355712);
            __settings_lblcomsettings = CreateLabel(__settings_frmsettings, "__settings_lblcomsettings", 16, 10, 95, 20, " Com Settings", -3552823, -16777216, true, 10f);
            __settings_lbllinktype = CreateLabel(__settings_frmsettings, "__settings_lbllinktype", 15, 100, 55, 20, "Link type", -3552823, -16777216, true, 9f);
            __settings_cbxlinktype = CreateCombo(__settings_frmsettings, "__settings_cbxlinktype", 75, 100, 130, true, true, "Google link", "Lat,Long", "Both");
            __settings_lblseconds = CreateLabel(__settings_frmsettings, "__settings_lblseconds", 165, 60, 70, 20, "seconds", -3552823, -16777216, false, 9f);
            __settings_cbxrefresh = CreateCombo(__settings_frmsettings, "__settings_cbxrefresh", 165, 35, 50, false, false, "0.5", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10");
            __settings_lblrefresh = CreateLabel(__settings_frmsettings, "__settings_lblrefresh", 160, 20, 50, 20, "Refresh", -3552823, -16777216, false, 9f);
            __settings_cbxbaud = CreateCombo(__settings_frmsettings, "__settings_cbxbaud", 75, 55, 65, true, true, "4800", "9600", "19200", "38400", "57600", "115200");
            __settings_cbxcom = CreateCombo(__settings_frmsettings, "__settings_cbxcom", 75, 30, 50, true, true, "1", "2", "3", "4", "5", "6", "7", "8", "9");
            __settings_lblbaud = CreateLabel(__settings_frmsettings, "__settings_lblbaud", 20, 55, 40, 20, "Baud", -3552823, -16777216, true, 9f);
            __settings_lblcom = CreateLabel(__settings_frmsettings, "__settings_lblcom", 20, 30, 40, 20, "COM", -3552823, -16777216, true, 9f);
            __settings_panel2 = CreatePanel(__settings_frmsettings, "__settings_panel2", 0, 18, 240, 2, -8355712);
            __settings_mnuok = CreateMenu("__settings_mnuok", "Ok", "__settings_frmsettings");
            __settings_mnucancel = CreateMenu("__settings_mnucancel", "Cancel", "__settings_frmsettings");

            // The contact form starts in pick-only layout, with the recipient label and text box
            // hidden.
            __settings_frmchoosecontact = CreateForm("__settings_frmchoosecontact", "Choose Contact", -2302756);
            __settings_lblchoosecontact1 = CreateLabel(__settings_frmchoosecontact, "__settings_lblchoosecontact1", 50, 10, 170, 20, "Recipient   (Required Field)", -2302756, -16777216, false, 9f);
            __settings_tbxchoosecontact = CreateTextBox(__settings_frmchoosecontact, "__settings_tbxchoosecontact", 10, 30, 215, 20, false, 8f);
            // The table is built inline rather than through a helper, because its constructor also
            // takes the control name.
            __settings_tblcontacts = new Dbasic.EnhancedControls.CEnhancedTable(this, "__settings_tblcontacts");
            __settings_tblcontacts.name = "__settings_tblcontacts";
            __settings_tblcontacts.Left = 10;
            __settings_tblcontacts.Top = 30;
            __settings_tblcontacts.Width = 215;
            __settings_tblcontacts.Height = 220;
            __settings_tblcontacts.Text = "";
            __settings_tblcontacts.propColor = Color.FromArgb(-657931);
            __settings_tblcontacts.ForeColor = Color.FromArgb(-16777216);
            __settings_tblcontacts.Enabled = true;
            __settings_tblcontacts.Visible = true;
            __settings_tblcontacts.Font = new Font(__settings_tblcontacts.Font.Name, 9f, __settings_tblcontacts.Font.Style);
            __settings_tblcontacts.AddEvents();
            __settings_frmchoosecontact.Controls.Add(__settings_tblcontacts);
            htControls.Add("__settings_tblcontacts", __settings_tblcontacts);
            __settings_lblchoosecontact = CreateLabel(__settings_frmchoosecontact, "__settings_lblchoosecontact", 10, 10, 135, 18, "Choose Contact", -2302756, -16777216, true, 9f);
            __settings_mnuchoosecontactok = CreateMenu("__settings_mnuchoosecontactok", "Ok", "__settings_frmchoosecontact");
            __settings_mnuchoosecontactcancel = CreateMenu("__settings_mnuchoosecontactcancel", "Cancel", "__settings_frmchoosecontact");

            // Page 2 of the settings holds the recipient, the mail program choice and the two
            // account lists.
            __settings_frmsettings1 = CreateForm("__settings_frmsettings1", "Settings", -3552823);
            __settings_ibtnarrowright1 = CreateImageButton(__settings_frmsettings1, "__settings_ibtnarrowright1", 45, 225, 30, 30, "", -2830136, "b4p.arrow-right.jpg");
            __settings_ibtnarrowleft1 = CreateImageButton(__settings_frmsettings1, "__settings_ibtnarrowleft1", 10, 225, 30, 30, "", -2830136, "b4p.arrow-left.jpg");
            __settings_btnbrowse = new Dbasic.EnhancedControls.CEnhancedButton(this);
            __settings_btnbrowse.name = "__settings_btnbrowse";
            __settings_btnbrowse.Left = 155;
            __settings_btnbrowse.Top = 55;
            __settings_btnbrowse.Width = 75;
            __settings_btnbrowse.Height = 23;
            __settings_btnbrowse.Text = "Browse";
            __settings_btnbrowse.BackColor = Color.FromArgb(-2830136);
            __settings_btnbrowse.ForeColor = Color.FromArgb(-16777216);
            __settings_btnbrowse.Enabled = true;
            __settings_btnbrowse.Visible = true;
            __settings_btnbrowse.Font = new Font(__settings_btnbrowse.Font.Name, 9f, __settings_btnbrowse.Font.Style);
            __settings_btnbrowse.AddEvents();
            __settings_frmsettings1.Controls.Add(__settings_btnbrowse);
            htControls.Add("__settings_btnbrowse", __settings_btnbrowse);
            __settings_lblpage2 = CreateLabel(__settings_frmsettings1, "__settings_lblpage2", 175, 245, 60, 20, "Page 2/2", -3552823, -16777216, true, 9f);
            __settings_lblrecipeint = CreateLabel(__settings_frmsettings1, "__settings_lblrecipeint", 15, 10, 150, 16, "Recipient  (optional)", -3552823, -16777216, true, 9f);
            __settings_lblflexmaccounts = CreateLabel(__settings_frmsettings1, "__settings_lblflexmaccounts", 15, 177, 150, 16, "WebIS FlexMail Account", -3552823, -16777216, true, 9f);
            __settings_lblpoaccount = CreateLabel(__settings_frmsettings1, "__settings_lblpoaccount", 15, 132, 150, 16, "Pocket Outlook Account", -3552823, -16777216, true, 9f);
            __settings_lblmailapp = CreateLabel(__settings_frmsettings1, "__settings_lblmailapp", 15, 105, 70, 20, "EMailAppl", -3552823, -16777216, true, 9f);
            __settings_lblmailsettings1 = CreateLabel(__settings_frmsettings1, "__settings_lblmailsettings1", 16, 80, 92, 20, " Mail Settings", -3552823, -16777216, true, 10f);
            __settings_cbxmailapp = CreateCombo(__settings_frmsettings1, "__settings_cbxmailapp", 90, 105, 140, true, true, "Pocket Outlook", "WebIS FlexMail");
            __settings_cbxpoaccounts = CreateCombo(__settings_frmsettings1, "__settings_cbxpoaccounts", 15, 150, 215, true, true);
            __settings_cbxflexmaccounts = CreateCombo(__settings_frmsettings1, "__settings_cbxflexmaccounts", 15, 195, 215, true, true);
            __settings_tbxrecipient = CreateTextBox(__settings_frmsettings1, "__settings_tbxrecipient", 15, 30, 215, 22, true, 9f);
            __settings_panel3 = CreatePanel(__settings_frmsettings1, "__settings_panel3", 0, 88, 240, 2, -8355712);
            __settings_mnuok1 = CreateMenu("__settings_mnuok1", "Ok", "__settings_frmsettings1");
            __settings_mnucancel1 = CreateMenu("__settings_mnucancel1", "Cancel", "__settings_frmsettings1");

            // Built last. Its splash image and button positions are adjusted again in
            // __main_app_start.
            __main_frmmain = CreateForm("__main_frmmain", "GPS Location", -3552823);
            // With an interval of 2700, this timer's only tick hides the splash.
            __main_timer2 = CreateTimer("__main_timer2", 2700);
            __main_imgsplash = CreateImage(__main_frmmain, "__main_imgsplash", 20, 235, 150, 230, "b4p.Splash.jpg");
            __main_ibtnconnect = CreateImageButton(__main_frmmain, "__main_ibtnconnect", 62, 165, 112, 34, "Connect", -2830136, "b4p.btnConnect2.jpg");
            __main_imggpson = CreateImage(__main_frmmain, "__main_imggpson", 200, 40, 32, 32, "b4p.icon_gps_on1.jpg");
            __main_imggpsoff = CreateImage(__main_frmmain, "__main_imggpsoff", 200, 5, 32, 32, "b4p.icon_gps_off1.jpg");
            // The 500 interval is replaced at connect time by the refresh setting.
            __main_timer1 = CreateTimer("__main_timer1", 500);
            __main_lblsatellitesv = CreateLabel(__main_frmmain, "__main_lblsatellitesv", 75, 130, 75, 20, "0", -3552823, -16777216, true, 9f);
            __main_lblsatellites = CreateLabel(__main_frmmain, "__main_lblsatellites", 10, 130, 65, 20, "Satellites :", -3552823, -16777216, true, 9f);
            __main_lbllongitudev = CreateLabel(__main_frmmain, "__main_lbllongitudev", 10, 95, 215, 25, "0.000000 E", -3552823, -8388480, true, 15f);
            __main_lbllatitudev = CreateLabel(__main_frmmain, "__main_lbllatitudev", 10, 45, 215, 25, "0.000000 N", -3552823, -8388480, true, 15f);
            __main_lbllongitude = CreateLabel(__main_frmmain, "__main_lbllongitude", 10, 75, 70, 20, "Longitude", -3552823, -16777216, true, 9f);
            __main_lbllatitude = CreateLabel(__main_frmmain, "__main_lbllatitude", 10, 25, 70, 20, "Latitude", -3552823, -16777216, true, 9f);
            __main_pnlbuttons = CreatePanel(__main_frmmain, "__main_pnlbuttons", 0, 210, 240, 60, -16777216);
            __main_ibtnnotes = CreateImageButton(__main_pnlbuttons, "__main_ibtnnotes", 122, 7, 45, 45, "", -2830136, "b4p.iphone-notes.jpg");
            __main_ibtnclipboard = CreateImageButton(__main_pnlbuttons, "__main_ibtnclipboard", 177, 9, 43, 43, "", -2830136, "b4p.iphone-clipboard.jpg");
            __main_ibtnmail = CreateImageButton(__main_pnlbuttons, "__main_ibtnmail", 67, 7, 45, 45, "", -2830136, "b4p.iphone-mail.jpg");
            __main_ibtnsms = CreateImageButton(__main_pnlbuttons, "__main_ibtnsms", 12, 7, 45, 45, "", -9211021, "b4p.iphone-sms.jpg");
            __main_mnuexit = CreateMenu("__main_mnuexit", "Exit", "__main_frmmain");
            __main_mnumenu = CreateMenu("__main_mnumenu", "Menu", "__main_frmmain");
            // Settings and About hang under the Menu entry rather than directly under the form.
            __main_mnusettings = CreateMenu("__main_mnusettings", "Settings", "__main_mnumenu");
            __main_mnuabout = CreateMenu("__main_mnuabout", "About", "__main_mnumenu");
        }
        /// <summary>
        /// The second argument ignores user overrides, so parsing and formatting always use '.' as
        /// the decimal separator, whatever the device settings are.
        /// </summary>
        public static System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo("en-US", false);
        /// <summary>
        /// del0 to del3 are the sub signatures by argument count. Each returns a string.
        /// </summary>
        public delegate string del0();
        public delegate string del1(string a);
        public delegate string del2(string a, string b);
        public delegate string del3(string a, string b, string c);
    }
}
