// Test helper: starts the program as Main does, new b4p(args) on an STA thread, and drives it as
// a user does: clicks its controls on the form's thread, reads its screen and answers its message
// boxes.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dbasic;
using Dbasic.EnhancedControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dbasic.Tests {
    public class App : IDisposable {
        public static readonly string Folder = Path.GetDirectoryName(typeof(b4p).Assembly.Location);
        public static readonly string SettingsFile = Path.Combine(Folder, "Settings.txt");
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(Folder, "../../../../stubs"));
        public const string Fix = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
        public b4p Program;
        public Form Main;
        public StringWriter Output = new StringWriter();
        private Thread thread;
        private Process receiver;
        private IAsyncResult lastCall;
        public App() {
            Console.SetOut(Output);
            thread = new Thread(() => new b4p(new string[0]));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Main = Until(() => Application.OpenForms.OfType<CEnhancedForm>().FirstOrDefault(form => form.Visible));
            Program = (b4p)typeof(CEnhancedForm).GetField("b4p", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main);
        }
        public static T Until<T>(Func<T> find, int seconds = 10) where T : class {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50)) {
                T found = find();
                if (found != null) {
                    return found;
                }
            }
            throw new TimeoutException();
        }
        public T On<T>(Func<T> action) {
            return (T)Main.Invoke(action);
        }
        public Control Control(string name) {
            return (Control)Program.htControls[name];
        }
        public string Text(string name) {
            return On(() => Control(name).Text);
        }
        public bool Shows(string name) {
            return On(() => Control(name).Visible);
        }
        /// <summary>
        /// Clicks a button or menu and returns at once; Wait() waits until its sub has ended.
        /// </summary>
        public IAsyncResult Click(string name) {
            return lastCall = Main.BeginInvoke((Action)(() => {
                object control = Program.htControls[name];
                if (control is MenuItem) {
                    ((MenuItem)control).PerformClick();
                } else {
                    ((Button)control).PerformClick();
                }
            }));
        }
        public IAsyncResult Sub(string name, params string[] values) {
            return lastCall = Main.BeginInvoke((Action)(() => ((Delegate)Program.htSubs[name]).DynamicInvoke(values)));
        }
        public void Wait(IAsyncResult call) {
            Assert.True(call.AsyncWaitHandle.WaitOne(10000), "The sub did not end.");
            Main.EndInvoke(call);
        }
        /// <summary>
        /// Waits for a message box, presses its button for the answer, waits until it has gone,
        /// so that the next call can't find it again, and returns its text.
        /// </summary>
        public string Answer(DialogResult answer = DialogResult.OK) {
            Form box = Until(() => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm" && form.Visible));
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke((Action)(() => box.Controls.OfType<Button>().First(button => button.Text == answer.ToString()).PerformClick()));
            Until(() => box.Visible && !box.IsDisposed ? null : box);
            return text;
        }
        /// <summary>
        /// Starts the GPS receiver stand-in on a new port, sending these sentences, and sets COM4
        /// to that port.
        /// </summary>
        public void Receiver(params string[] sentences) {
            string port = Path.Combine(Path.GetTempPath(), "gps-" + Guid.NewGuid().ToString("N"));
            File.WriteAllLines(port + ".nmea", sentences);
            receiver = Process.Start(new ProcessStartInfo("sh", "\"" + Stubs + "/gps-receiver.sh\" " + port + " " + port + ".nmea") { UseShellExecute = false });
            Until(() => File.Exists(port) ? port : null);
            Environment.SetEnvironmentVariable("COM4", port);
        }
        /// <summary>
        /// Connects to a receiver that sends these sentences (a fix where none are given) and
        /// waits until the fix at 48.117300 N shows.
        /// </summary>
        public void ConnectWithFix(params string[] sentences) {
            Receiver(sentences.Length == 0 ? new[] { Fix } : sentences);
            Wait(Click("__main_ibtnconnect"));
            Until(() => Text("__main_lbllatitudev") == "48.117300 N" ? "fix" : null);
        }
        /// <summary>
        /// Waits until a device stand-in has written its log, and returns the log.
        /// </summary>
        public static string Log(string path) {
            return Until(() => File.Exists(path) ? File.ReadAllText(path) : null);
        }
        public bool Ended(int seconds = 10) {
            return thread.Join(seconds * 1000);
        }
        public void Dispose() {
            if (thread.IsAlive) {
                // The last sub ends first: a close made inside its message box's loop would leave
                // the program's own loop running.
                if (lastCall != null) {
                    lastCall.AsyncWaitHandle.WaitOne(10000);
                }
                Program.quitFlag = true;
                Main.BeginInvoke((Action)Main.Close);
                thread.Join(10000);
            }
            if (receiver != null) {
                receiver.Kill();
            }
        }
    }
}
