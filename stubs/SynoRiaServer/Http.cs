// Stand-in for the SynoRia image service: a minimal HTTP/1.1 reader and writer for requests sent to it as a proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SynoRiaServer
{
    class UploadedFile
    {
        public string FileName;
        public byte[] Bytes;
    }

    /// <summary>
    /// One request: the target may be absolute ("POST http://host/path HTTP/1.1", as a proxy gets
    /// it) or a plain path with a Host header. Form fields from the query, url-encoded or
    /// multipart bodies keep repeated keys.
    /// </summary>
    class HttpRequest
    {
        public string Method, Url;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, List<string>> Form = new Dictionary<string, List<string>>();
        public readonly Dictionary<string, UploadedFile> Files = new Dictionary<string, UploadedFile>();
        public readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();

        /// <summary>The first value of a form field, or null.</summary>
        public string this[string key] { get { List<string> v; return Form.TryGetValue(key, out v) ? v[0] : null; } }

        public List<string> All(string key)
        {
            List<string> v;
            return Form.TryGetValue(key, out v) ? v : new List<string>();
        }

        /// <summary>
        /// Null when the connection closed before a request line. A "100 Continue" asked for goes
        /// to output.
        /// </summary>
        public static HttpRequest Read(Stream stream, Stream output)
        {
            var line = ReadLine(stream);
            if (string.IsNullOrEmpty(line)) return null;
            var parts = line.Split(' ');
            var request = new HttpRequest { Method = parts[0].ToUpperInvariant() };
            for (var header = ReadLine(stream); !string.IsNullOrEmpty(header); header = ReadLine(stream))
            {
                int colon = header.IndexOf(':');
                if (colon > 0) request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            string target = parts.Length > 1 ? parts[1] : "/", host;
            request.Url = target.Contains("://") ? target
                : (request.Headers.TryGetValue("Host", out host) ? host : "") + target;

            string value;
            if (request.Headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                output.Write(cont, 0, cont.Length);
                output.Flush();
            }

            byte[] body;
            if (request.Headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                body = ReadChunked(stream);
            else
                body = ReadExactly(stream, request.Headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0);

            int query = request.Url.IndexOf('?');
            if (query >= 0) request.AddUrlEncoded(request.Url.Substring(query + 1));
            string type;
            request.Headers.TryGetValue("Content-Type", out type);
            type = type ?? "";
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                request.AddMultipart(body, HeaderParameter(type, "boundary"));
            else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                request.AddUrlEncoded(Encoding.UTF8.GetString(body));

            if (request.Headers.TryGetValue("Cookie", out value))
                foreach (var pair in value.Split(';'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) request.Cookies[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                }
            return request;
        }

        private void Add(string key, string value)
        {
            List<string> values;
            if (!Form.TryGetValue(key, out values)) Form[key] = values = new List<string>();
            values.Add(value);
        }

        private void AddUrlEncoded(string text)
        {
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? "" : pair.Substring(eq + 1);
                Add(Unescape(key), Unescape(value));
            }
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private void AddMultipart(byte[] body, string boundary)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var blank = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                if (start < body.Length && body[start] == '\r') start++;
                if (start < body.Length && body[start] == '\n') start++;
                int next = IndexOf(body, delimiter, start);
                if (next < 0) break;
                int end = next;
                if (end > start && body[end - 1] == '\n') end--;
                if (end > start && body[end - 1] == '\r') end--;
                int headerEnd = IndexOf(body, blank, start);
                if (headerEnd >= 0 && headerEnd < end)
                {
                    var headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                    var content = new byte[end - headerEnd - blank.Length];
                    Buffer.BlockCopy(body, headerEnd + blank.Length, content, 0, content.Length);
                    string name = null, fileName = null;
                    foreach (var header in headers.Split(new[] { "\r\n" }, StringSplitOptions.None))
                        if (header.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                        {
                            name = HeaderParameter(header, "name");
                            fileName = HeaderParameter(header, "filename");
                        }
                    if (name != null)
                    {
                        if (fileName != null) Files[name] = new UploadedFile { FileName = fileName, Bytes = content };
                        else Add(name, Encoding.UTF8.GetString(content));
                    }
                }
                pos = next;
            }
        }

        /// <summary>A "key=value" or key="value" parameter of a header value, or null.</summary>
        private static string HeaderParameter(string header, string key)
        {
            foreach (var part in header.Split(';'))
            {
                var p = part.Trim();
                if (!p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) continue;
                return p.Substring(key.Length + 1).Trim('"');
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') bytes.Add((byte)b);
            if (b < 0 && bytes.Count == 0) return null;
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            var buffer = new byte[length];
            int read = 0, n;
            while (read < length && (n = stream.Read(buffer, read, length - read)) > 0) read += n;
            if (read < length) throw new EndOfStreamException("request body cut short");
            return buffer;
        }

        private static byte[] ReadChunked(Stream stream)
        {
            var body = new MemoryStream();
            while (true)
            {
                // Chunk extensions after ';' are dropped, and trailer lines are read and
                // discarded, whereas HTTP/1.1 lets trailers carry header fields.
                var size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16);
                if (size == 0) break;
                body.Write(ReadExactly(stream, size), 0, size);
                ReadLine(stream);
            }
            while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            return body.ToArray();
        }
    }

    class HttpResponse
    {
        public int Code = 200;
        public string Reason = "OK";
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];
        public readonly List<string> SetCookies = new List<string>();

        public static HttpResponse Text(string text, int code = 200, string reason = "OK")
        {
            return new HttpResponse { Code = code, Reason = reason, Body = Encoding.UTF8.GetBytes(text) };
        }

        public void Write(Stream stream)
        {
            var head = new StringBuilder();
            head.AppendFormat("HTTP/1.1 {0} {1}\r\n", Code, Reason);
            head.AppendFormat("Content-Type: {0}\r\n", ContentType);
            head.AppendFormat("Content-Length: {0}\r\n", Body.Length);
            foreach (var cookie in SetCookies) head.AppendFormat("Set-Cookie: {0}\r\n", cookie);
            // Each response tells the client to close the connection, so this stub offers no
            // keep-alive.
            head.Append("Connection: close\r\n\r\n");
            var bytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(Body, 0, Body.Length);
            stream.Flush();
        }
    }
}
