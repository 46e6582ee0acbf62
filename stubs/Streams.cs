// Replacement for the streams of the compiler's runtime: the files that b4p.htStreams holds while
// the program reads or writes them.
using System.IO;
using System.Text;

namespace Dbasic.EnhancedControls {
    public interface IStream {
        void Close();
    }
    public class CStreamWriter : StreamWriter, IStream {
        public CStreamWriter(string path, bool append, Encoding encoding) : base(path, append, encoding) {
        }
    }
    public class CStreamReader : StreamReader, IStream {
        public CStreamReader(string path, Encoding encoding) : base(path, encoding) {
        }
    }
}
