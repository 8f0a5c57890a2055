// Server stand-in: stands in for the app's web servers by serving stubs/Server/content/<host>/<path> over HTTP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace StubServer
{
    /// <summary>
    /// Usage: Server [port] [content folder]; or the settings STUB_SERVER_PORT and STUB_SERVER_CONTENT.
    /// Prints "port NNNN" as its first line, then one line per request: "METHOD URL STATUS".
    /// Takes requests in proxy form (GET http://host/path HTTP/1.1) or plain form with a Host header,
    /// answers each with Connection: close, and runs until killed.
    /// </summary>
    public static class Program
    {
        private static string contentRoot;

        public static int Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("STUB_SERVER_PORT");
            int port = string.IsNullOrEmpty(portText) ? 0 : int.Parse(portText, CultureInfo.InvariantCulture);
            string root = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("STUB_SERVER_CONTENT");
            contentRoot = string.IsNullOrEmpty(root) ? FindContentRoot() : Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
            if (contentRoot == null || !Directory.Exists(contentRoot))
            {
                Console.Error.WriteLine("No content folder found (stubs/Server/content); give it as the second argument or STUB_SERVER_CONTENT.");
                return 1;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("port " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Handle(client));
            }
        }

        private static string FindContentRoot()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "stubs", "Server", "content");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        private static void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    StreamReader reader = new StreamReader(stream, Encoding.Latin1);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                        {
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                    }
                    Respond(stream, requestLine, headers);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("request failed: " + e.Message);
                }
            }
        }

        private static void Respond(Stream stream, string[] requestLine, Dictionary<string, string> headers)
        {
            if (requestLine.Length != 3)
            {
                Send(stream, 400, "Bad Request", null, null, false);
                return;
            }
            string method = requestLine[0];
            string target = requestLine[1];
            Uri url;
            string host;
            headers.TryGetValue("Host", out host);
            if (!Uri.TryCreate(target.StartsWith("/") ? "http://" + host + target : target, UriKind.Absolute, out url))
            {
                Log(method, target, 400);
                Send(stream, 400, "Bad Request", null, null, false);
                return;
            }
            if (method != "GET" && method != "HEAD")
            {
                Log(method, target, 405);
                Send(stream, 405, "Method Not Allowed", null, null, false);
                return;
            }
            bool head = method == "HEAD";

            // The query is not part of the file's name; a folder serves its index.json.
            string path = Path.GetFullPath(Path.Combine(contentRoot, url.Host, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')));
            if (Directory.Exists(path))
            {
                path = Path.Combine(path, "index.json");
            }
            if (!path.StartsWith(contentRoot + Path.DirectorySeparatorChar) || !File.Exists(path))
            {
                Log(method, target, 404);
                Send(stream, 404, "Not Found", null, null, head);
                return;
            }

            byte[] body = File.ReadAllBytes(path);
            DateTime modified = File.GetLastWriteTimeUtc(path);
            modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            string etag = "\"" + Convert.ToHexString(SHA256.HashData(body), 0, 8).ToLowerInvariant() + "\"";

            List<string> extra = new List<string>();
            extra.Add("ETag: " + etag);
            extra.Add("Last-Modified: " + modified.ToString("r", CultureInfo.InvariantCulture));
            extra.Add("Accept-Ranges: bytes");

            if (NotModified(headers, etag, modified))
            {
                Log(method, target, 304);
                Send(stream, 304, "Not Modified", extra, null, true);
                return;
            }

            // "bytes=N-" or "bytes=N-M": the raw file's bytes, never compressed, so a partial file can be continued.
            // A Range header of another form is ignored and the whole file sent, as HTTP allows.
            string range;
            // No If-Range header is read, so a range is served even when the client's copy is
            // older than the file, where an HTTP server that honours If-Range sends the whole file
            // instead.
            string[] bounds = headers.TryGetValue("Range", out range) && range.StartsWith("bytes=") ? range.Substring(6).Split('-') : new string[0];
            long first, last = body.Length - 1;
            if (bounds.Length == 2 && long.TryParse(bounds[0], out first) && (bounds[1] == "" || (long.TryParse(bounds[1], out last) && last >= first)))
            {
                if (first >= body.Length)
                {
                    extra.Add("Content-Range: bytes */" + body.Length);
                    Log(method, target, 416);
                    Send(stream, 416, "Range Not Satisfiable", extra, null, head);
                    return;
                }
                last = Math.Min(last, body.Length - 1);
                extra.Add("Content-Range: bytes " + first + "-" + last + "/" + body.Length);
                extra.Add("Content-Type: " + ContentType(path));
                Log(method, target, 206);
                Send(stream, 206, "Partial Content", extra, body[(int)first..(int)(last + 1)], head);
                return;
            }

            extra.Add("Content-Type: " + ContentType(path));
            extra.Add("Vary: Accept-Encoding");
            string acceptEncoding;
            if (headers.TryGetValue("Accept-Encoding", out acceptEncoding) && acceptEncoding.Contains("gzip", StringComparison.OrdinalIgnoreCase))
            {
                using (MemoryStream packed = new MemoryStream())
                {
                    using (GZipStream gzip = new GZipStream(packed, CompressionLevel.Optimal))
                    {
                        gzip.Write(body, 0, body.Length);
                    }
                    body = packed.ToArray();
                }
                extra.Add("Content-Encoding: gzip");
            }
            Log(method, target, 200);
            Send(stream, 200, "OK", extra, body, head);
        }

        /// <summary>
        /// If-None-Match (strong or W/ weak form of the tag, or *) decides when present; otherwise
        /// If-Modified-Since not older than the file's write time means not modified.
        /// </summary>
        private static bool NotModified(Dictionary<string, string> headers, string etag, DateTime modified)
        {
            string value;
            if (headers.TryGetValue("If-None-Match", out value))
            {
                foreach (string tag in value.Split(','))
                {
                    string t = tag.Trim();
                    if (t == "*" || (t.StartsWith("W/") ? t.Substring(2) : t) == etag)
                    {
                        return true;
                    }
                }
                return false;
            }
            DateTime since;
            return headers.TryGetValue("If-Modified-Since", out value)
                && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since)
                && since >= modified;
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".txt": return "text/plain; charset=utf-8";
                case ".html": return "text/html; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }

        private static void Send(Stream stream, int status, string reason, List<string> extra, byte[] body, bool head)
        {
            StringBuilder text = new StringBuilder();
            text.Append("HTTP/1.1 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            text.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            text.Append("Connection: close\r\n");
            if (extra != null)
            {
                foreach (string line in extra)
                {
                    text.Append(line).Append("\r\n");
                }
            }
            if (status != 304)
            {
                text.Append("Content-Length: ").Append(body == null ? 0 : body.Length).Append("\r\n");
            }
            text.Append("\r\n");
            byte[] headerBytes = Encoding.Latin1.GetBytes(text.ToString());
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (body != null && !head)
            {
                stream.Write(body, 0, body.Length);
            }
            stream.Flush();
        }

        private static void Log(string method, string target, int status)
        {
            Console.WriteLine(method + " " + target + " " + status);
        }
    }
}
