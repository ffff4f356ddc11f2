/*
 * Stand-in for the printer and its USB I/O library (UnifiedIODotNET): a printer is a folder.
 * UIO_DEVICES names a root folder with one sub-folder per port name (USB001, ...); a request's
 * URI is a path inside the printer's folder. GET returns the file (200) or 404, PUT writes the
 * body (200), POST writes it (201), DELETE removes the file (200) or 404, and any other method
 * gets 405. Where the folder holds a .password file, a request with another password gets 401.
 * The IEEE 1284 device ID is the text of the folder's .deviceid file.
 */
using System;
using System.IO;
using System.Text;

namespace UnifiedIODotNET
{
    public class Address : IDisposable
    {
        private readonly string _folder;

        private Address(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// The printer on the given port, or null when no printer answers there.
        /// </summary>
        public static Address CreateAddressFromPortName(string portName)
        {
            string root = Environment.GetEnvironmentVariable("UIO_DEVICES");
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(portName))
            {
                return null;
            }
            string folder = Path.Combine(root, portName);
            return Directory.Exists(folder) ? new Address(folder) : null;
        }

        public HTTPRequest CreateHTTPRequest()
        {
            return new HTTPRequest(_folder);
        }

        /// <summary>
        /// Copies at most maxLength characters of the device ID into deviceID and returns their
        /// count; 0 and an empty string where the printer has none.
        /// </summary>
        public int GetDeviceAttributes(int attribute, out string deviceID, int maxLength)
        {
            string file = Path.Combine(_folder, ".deviceid");
            deviceID = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
            if (deviceID.Length > maxLength)
            {
                deviceID = deviceID.Substring(0, maxLength);
            }
            return deviceID.Length;
        }

        public void Dispose()
        {
        }
    }

    public class HTTPRequest : IDisposable
    {
        private readonly string _folder;
        private string _method = string.Empty;
        private string _uri = "/";
        private string _password = string.Empty;
        private string _content = string.Empty;

        internal HTTPRequest(string folder)
        {
            _folder = folder;
        }

        public void SetMethod(string method) { _method = method ?? string.Empty; }
        public void SetURI(string uri) { _uri = uri ?? "/"; }
        public void SetUserName(string userName) { }
        public void SetPassword(string password) { _password = password ?? string.Empty; }
        public void SetContent(string content) { _content = content ?? string.Empty; }
        public void SetContentType(string contentType) { }

        public HTTPResponse GetResponse()
        {
            string passwordFile = Path.Combine(_folder, ".password");
            if (File.Exists(passwordFile) && File.ReadAllText(passwordFile).Trim() != _password)
            {
                return new HTTPResponse(401, null);
            }

            string file = Path.Combine(_folder, _uri.Split('?')[0].TrimStart('/'));
            switch (_method.ToUpperInvariant())
            {
                case "GET":
                    return File.Exists(file) ? new HTTPResponse(200, File.ReadAllBytes(file)) : new HTTPResponse(404, null);
                case "PUT":
                case "POST":
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, _content);
                    return new HTTPResponse(_method.ToUpperInvariant() == "PUT" ? 200 : 201, null);
                case "DELETE":
                    if (!File.Exists(file))
                    {
                        return new HTTPResponse(404, null);
                    }
                    File.Delete(file);
                    return new HTTPResponse(200, null);
                default:
                    return new HTTPResponse(405, null);
            }
        }

        public void Dispose()
        {
        }
    }

    public class HTTPResponse : IDisposable
    {
        private readonly int _statusCode;
        private readonly byte[] _content;

        internal HTTPResponse(int statusCode, byte[] content)
        {
            _statusCode = statusCode;
            _content = content ?? new byte[0];
        }

        public int GetStatusCode() { return _statusCode; }
        public byte[] GetContentBytes() { return _content; }
        public string GetContent() { return Encoding.UTF8.GetString(_content); }

        public void Dispose()
        {
        }
    }
}
