// Stand-in for UnityEngine.WWW: a real HTTP (or file://) request on a background thread; a coroutine
// yielding it resumes at the first frame after it is done. Other areas add texture/assetBundle in their own part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction
    {
        // Takes the proxy from http_proxy, as .NET does by default.
        static readonly HttpClient client = new HttpClient();

        readonly string requestUrl;
        volatile bool done;
        string failure;
        byte[] body = new byte[0];

        public WWW(string url) : this(url, null, null) { }

        // With postData the request is a POST (form-encoded unless the headers name another type), else a GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            Dictionary<string, string> headersCopy = headers == null ? null : new Dictionary<string, string>(headers);
            ThreadPool.QueueUserWorkItem(_ => Fetch(postData, headersCopy));
        }

        public bool isDone { get { return done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done ? body : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
        public override bool keepWaiting { get { return !done; } }
        // Releases the downloaded data; an asset bundle already taken from it stays.
        public void Dispose() { body = new byte[0]; }

        void Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri = new Uri(requestUrl.StartsWith("jar:", StringComparison.Ordinal) ? requestUrl.Substring(4) : requestUrl);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath)) body = File.ReadAllBytes(uri.LocalPath);
                    else failure = "Couldn't open file " + uri.LocalPath;
                    return;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                            if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (HttpResponseMessage response = client.Send(request))
                    {
                        MemoryStream buffer = new MemoryStream();
                        response.Content.ReadAsStream().CopyTo(buffer);
                        body = buffer.ToArray();
                        if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }
}
