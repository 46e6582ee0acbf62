// Replacement for the serial port library (Serial.Serial). COM<n> is the device file that the
// environment variable COM<n> names, for example COM4=/dev/ttyUSB0, or the port of the GPS
// receiver stand-in (gps-receiver.sh). stty sets its speed and framing, and a background reader
// gathers what arrives.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Serial {
    public class Serial {
        private int port;
        private int baud;
        private string parity;
        private int dataBits;
        private float stopBits;
        private FileStream stream;
        private StringBuilder buffer = new StringBuilder();
        public Serial(int port, int baud, string parity, int dataBits, float stopBits) {
            this.port = port;
            this.baud = baud;
            this.parity = parity;
            this.dataBits = dataBits;
            this.stopBits = stopBits;
        }
        public bool PortOpen {
            get { return stream != null; }
            set {
                if (value && stream == null) {
                    Open();
                } else if (!value && stream != null) {
                    stream.Close();
                    stream = null;
                }
            }
        }
        public int InBufferCount {
            get {
                lock (buffer) {
                    return buffer.Length;
                }
            }
        }
        public string InputString() {
            lock (buffer) {
                string text = buffer.ToString();
                buffer.Length = 0;
                return text;
            }
        }
        private void Open() {
            string device = Environment.GetEnvironmentVariable("COM" + port);
            if (device == null || !File.Exists(device)) {
                throw new IOException("COM" + port + " is not there.");
            }
            string framing = parity == "E" ? "parenb -parodd" : parity == "O" ? "parenb parodd" : "-parenb";
            framing += " cs" + dataBits + (stopBits == 2f ? " cstopb" : " -cstopb");
            Process stty = Process.Start(new ProcessStartInfo("stty", "-F \"" + device + "\" " + baud + " " + framing + " raw -echo") { UseShellExecute = false });
            stty.WaitForExit();
            if (stty.ExitCode != 0) {
                throw new IOException("COM" + port + " can't be set up.");
            }
            stream = new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start(stream);
        }
        private void Read(object state) {
            FileStream source = (FileStream)state;
            byte[] bytes = new byte[1024];
            try {
                int count;
                while ((count = source.Read(bytes, 0, bytes.Length)) > 0 && source == stream) {
                    lock (buffer) {
                        buffer.Append(Encoding.ASCII.GetString(bytes, 0, count));
                    }
                }
            } catch (Exception) {
                // The port was closed.
            }
        }
    }
}
