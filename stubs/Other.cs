// Replacement for the compiler's runtime helpers (class Other): text, numbers, starting programs
// and the images embedded in b4p.exe.
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace Dbasic {
    public class Other {
        public Other(b4p b4p) {
        }
        public string SubString(string text, int start, int length) {
            return text.Substring(start, length);
        }
        public string IsNumber(string text) {
            double number;
            return double.TryParse(text, NumberStyles.Float, b4p.cul, out number) ? "true" : "false";
        }
        /// <summary>
        /// The device hands a program its arguments as one text, which the program reads as it
        /// likes; so the text, quoted for Mono, comes to the program as one argument.
        /// </summary>
        public void Shell(string program, string arguments) {
            Process.Start(program, "'" + arguments.Replace("'", "'\\''") + "'");
        }
        public Bitmap GetBitmapFromResource(string name) {
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
        }
    }
}
