// Replacement for the NMEA decoding library (DecodeGPS.GPS). GPSStream takes the text that the
// receiver sent, keeps a partial sentence for the next call, and decodes each whole sentence with
// a right checksum: GGA (position and satellites in use) and RMC (position). GPSDecoded is raised
// after each decoded sentence.
using System;
using System.Globalization;

namespace DecodeGPS {
    public class GPS {
        public event EventHandler GPSDecoded;
        public double DecimalLatitude;
        public double DecimalLongitude;
        public string NumberOfSatellites = "";
        private string partial = "";
        public void GPSStream(string text) {
            string[] lines = (partial + text).Split('\n');
            partial = lines[lines.Length - 1];
            for (int index = 0; index < lines.Length - 1; index++) {
                if (Decode(lines[index].Trim()) && GPSDecoded != null) {
                    GPSDecoded(this, EventArgs.Empty);
                }
            }
        }
        private bool Decode(string sentence) {
            int star = sentence.IndexOf('*');
            if (!sentence.StartsWith("$") || star == -1) {
                return false;
            }
            int checksum = 0;
            for (int index = 1; index < star; index++) {
                checksum ^= sentence[index];
            }
            int expected;
            if (!int.TryParse(sentence.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out expected) || expected != checksum) {
                return false;
            }
            string[] fields = sentence.Substring(1, star - 1).Split(',');
            string type = fields[0].Length < 3 ? "" : fields[0].Substring(fields[0].Length - 3);
            // GGA: 2-5 position, 6 fix quality (0 is none), 7 satellites. RMC: 2 status (A is a
            // fix), 3-6 position.
            if (type == "GGA" && fields.Length > 7 && fields[6] != "" && fields[6] != "0") {
                SetPosition(fields, 2);
                NumberOfSatellites = fields[7];
                return true;
            }
            if (type == "RMC" && fields.Length > 6 && fields[2] == "A") {
                SetPosition(fields, 3);
                return true;
            }
            return false;
        }
        /// <summary>
        /// ddmm.mmmm (dddmm.mmmm for longitude) is dd + mm.mmmm / 60, negative for S and W.
        /// </summary>
        private void SetPosition(string[] fields, int first) {
            DecimalLatitude = ToDegrees(fields[first], fields[first + 1] == "S");
            DecimalLongitude = ToDegrees(fields[first + 2], fields[first + 3] == "W");
        }
        private static double ToDegrees(string value, bool negative) {
            double number = double.Parse(value, CultureInfo.InvariantCulture);
            double degrees = Math.Floor(number / 100d);
            degrees += (number - degrees * 100d) / 60d;
            return negative ? -degrees : degrees;
        }
    }
}
