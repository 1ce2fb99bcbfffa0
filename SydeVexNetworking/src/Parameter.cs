/*
 * Describes one request parameter as text, bytes or a file, together with its MIME type. Only the
 * two-string constructor sets Value, which is what url-encoded forms read. The byte and data
 * constructors fill Buffer instead, and the file constructor fills FilePath and leaves Buffer
 * null.
 */
using System.Text;

namespace SydeVex.Networking
{
    public class Parameter
    {
        public const string MimeTypeTextPlain = "text/plain";
        public const string MimeTypeBinary = "application/octet-stream";

        public string Name { get; private set; }

        public string Value { get; private set; }

        public string MimeType { get; private set; }

        public byte[] Buffer { get; private set; }

        public string FilePath { get; private set; }

        public string FileName { get; private set; }

        public Parameter(string name, string value)
            : this(name, Encoding.UTF8.GetBytes(value), MimeTypeTextPlain)
        {
            // Value keeps the original string, because the chained constructor stores only its
            // UTF-8 bytes.
            Value = value;
        }

        public Parameter(string name, string data, string mimeType = MimeTypeBinary)
        {
            Name = name;
            Buffer = Encoding.UTF8.GetBytes(data);
            MimeType = mimeType;
        }

        public Parameter(string name, byte[] data, string mimeType = MimeTypeBinary)
        {
            Name = name;
            Buffer = data;
            MimeType = mimeType;
        }

        public Parameter(string name, string filePath, string mimeType, string fileName = "")
        {
            Name = name;
            FilePath = filePath;
            MimeType = mimeType;
            FileName = fileName;
        }
    }
}
