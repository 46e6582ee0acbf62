// Stand-in for the device's hardware library (System.Hardware): there is no backlight here, so
// the backlight calls say what they would do on standard output. The clipboard is the real one.
using System.Windows.Forms;

namespace System {
    public class Hardware {
        public void BackLightOn() {
            Console.WriteLine("Backlight: on");
        }
        public void BackLightNormal() {
            Console.WriteLine("Backlight: normal");
        }
        /// <summary>
        /// Keeps the device from sleeping; nothing sleeps here.
        /// </summary>
        public void KeepAlive() {
        }
        public void SetClipboardData(string text) {
            Clipboard.SetText(text);
        }
    }
}
