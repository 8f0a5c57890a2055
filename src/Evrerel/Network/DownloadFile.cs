/*
 * Downloads a URL to a local file on a background response callback and reports one DownloadStatus
 * through Dispatcher.Add instead of calling the delegate directly. Each public Load variant builds
 * an HttpWebRequest that asks for gzip, optionally adds a conditional header from the file's write
 * time or a stored ".etag" sidecar, and hands it to LoadWithRequest. ResponceCallback turns the
 * response into a file via SaveStreamToFile, which unpacks gzip bodies and records the new ETag.
 * The Enqueue variants run the synchronous forms as work items on one shared static queue.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Evrerel.Network
{
    public static class DownloadFile
    {      
        public delegate void CompleteDelegate(DownloadStatus status);

        /// <summary>
        /// Complete and WriteError come from a received body, NotModified from a 304 reply or an
        /// existing file in LoadWithCheck, and LoadingError from every other failure.
        /// </summary>
        public enum DownloadStatus
        {
            Complete,
            NotModified,
            LoadingError,
            WriteError
        }
        /// <summary>
        /// Shared by all Enqueue methods, so their downloads go through one BackgroundWorkQueue
        /// instance.
        /// </summary>
        private static BackgroundWorkQueue downloadQueue = new BackgroundWorkQueue();
        public static void Load(Uri url, string path, CompleteDelegate complete, bool sync = false)
        {
            HttpWebRequest request = GzipRequest(url);
            LoadWithRequest(request, path, complete, sync);
        }

        /// <summary>
        /// Only checks that the file exists, with no request and no freshness test, so any existing
        /// file, even empty, reports NotModified.
        /// </summary>
        public static void LoadWithCheck(Uri url, string path, CompleteDelegate complete, bool sync = false)
        {
            if (File.Exists(path))
            {
                Dispatcher.Add(() => complete(DownloadStatus.NotModified));
            }
            else
            {
                Load(url, path, complete, sync);
            }
        }

        /// <summary>
        /// The write time of the local file is sent as If-Modified-Since, so a server that honours
        /// it answers 304 when the copy is current.
        /// </summary>
        public static void LoadWithDate(Uri url, string path, CompleteDelegate complete, bool sync = false)
        {
            HttpWebRequest request = IfModifiedSinceRequest(GzipRequest(url), path);
            LoadWithRequest(request, path, complete, sync);
        }

        public static void LoadWithEtag(Uri url, string path, CompleteDelegate complete, bool sync = false)
        {
            HttpWebRequest request = IfNoneMatchRequest(GzipRequest(url), path);
            LoadWithRequest(request, path, complete, sync);
        }

        /// <summary>
        /// Any read failure, such as a missing sidecar, gives null, and IfNoneMatchRequest then
        /// sends no If-None-Match header.
        /// </summary>
        private static string LoadEtagFromFile(string path)
        {
            string etagPath = path + ".etag";
            try
            {
                return Utils.ReadAllText(etagPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null or empty ETag writes nothing, so an older sidecar file, if present, is left in
        /// place.
        /// </summary>
        private static void SaveEtagToFile(string path, string etag)
        {
            if (string.IsNullOrEmpty(etag))
            {
                return;
            }
            // The stored value is later sent unchanged as If-None-Match.
            string etagPath = path + ".etag";

            try
            {
                Utils.WriteAllText(etagPath, etag);
            }
            catch (Exception e)
            {
                Debug.LogError("Can't save etag for path: " + path + " " + e.Message);
            }
        }

        private static HttpWebRequest GzipRequest(Uri url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add("Accept-Encoding", "gzip");
            return request;
        }

        /// <summary>
        /// Pairs with SaveStreamToFile, which stores the ETag under the same path + ".etag" name
        /// after a successful save.
        /// </summary>
        private static HttpWebRequest IfNoneMatchRequest(HttpWebRequest request, string path)
        {
            string etag = LoadEtagFromFile(path);
            if (!string.IsNullOrEmpty(etag))
            {
                request.Headers.Add("If-None-Match", etag);
            }
            return request;
        }

        private static HttpWebRequest IfModifiedSinceRequest(HttpWebRequest request, string path)
        {
            DateTime lastModifiedDate = File.GetLastWriteTimeUtc(path);
            request.IfModifiedSince = lastModifiedDate;
            return request;
        }

        /// <summary>
        /// With sync set, the calling thread blocks until the whole callback, including the file
        /// write, has run; the delegate itself still runs later through Dispatcher.
        /// </summary>
        private static void LoadWithRequest(HttpWebRequest request, string path, CompleteDelegate complete, bool sync = false)
        {
            if (sync)
            {                
                using (AutoResetEvent waitEvent = new AutoResetEvent(false))
                {
                    request.BeginGetResponse(result =>
                    {
                        ResponceCallback(result, request, path, complete);
                        // Set comes after ResponceCallback so that the WaitOne below does not
                        // release before the file is saved.
                        waitEvent.Set();
                    }, request);
                    waitEvent.WaitOne();
                }
            }
            else
            {
                request.BeginGetResponse(result =>
                {
                    ResponceCallback(result, request, path, complete);
                }, request);
            }
        }

        /// <summary>
        /// A 304 arrives as a WebException carrying a response, so the inner catch maps it to
        /// NotModified; a WebException without a response is rethrown and, like any other
        /// exception, becomes LoadingError in the outer catch.
        /// </summary>
        private static void ResponceCallback(IAsyncResult result, HttpWebRequest request, string path, CompleteDelegate complete)
        {
            HttpWebRequest asyncState = result.AsyncState as HttpWebRequest;
            try
            {
                try
                {
                    Debug.Log("DownloadFile.ResponceCallback: " + asyncState.RequestUri);

                    using (HttpWebResponse response = (HttpWebResponse)asyncState.EndGetResponse(result))
                    {
                        // The body is written before the status is queued, so a Complete status
                        // means the file is already on disk.
                        bool saved = SaveStreamToFile(response, path);
                        Dispatcher.Add(() =>
                        {
                            complete(saved ? DownloadStatus.Complete : DownloadStatus.WriteError);
                        });
                        if (saved)
                        {
                            Debug.Log("DownloadFile.loadedAndSaved: " + request.RequestUri + " " + path);
                        }
                    }
                }
                catch (WebException ex)
                {
                    if (ex.Response == null)
                    {
                        throw;
                    }
                    // For example a 304 gives NotModified, while 404 or 500 give LoadingError.
                    var status = (int)((HttpWebResponse)ex.Response).StatusCode;
                    Debug.Log("DownloadFile.Status code: " + status);
                    Dispatcher.Add(() =>
                    {
                        complete(status == 304 ? DownloadStatus.NotModified : DownloadStatus.LoadingError);
                    });
                }
            }
            catch (Exception e)
            {
                Debug.Log("DownloadFile.Can't download request to file: " + path + " " + e.Message);
                Dispatcher.Add(() =>
                {
                    complete(DownloadStatus.LoadingError);
                });
            }
        }

        /// <summary>
        /// Returns true once the body is on disk at path and its ETag is saved; on failure it
        /// removes the partial output and returns false.
        /// </summary>
        private static bool SaveStreamToFile(HttpWebResponse response, string path)
        {
            try
            {
                string finalPath = path;
                // Compares the header exactly, so only the value "gzip" takes the unpacking path.
                bool isGzip = response.Headers["Content-Encoding"] == "gzip";
                if (isGzip)
                {
                    // The gzip body is first stored beside the target, for example "data.json"
                    // becomes "data.json.gzip", while finalPath keeps the name the caller asked
                    // for.
                    path += ".gzip";
                }
                try
                {
                    String directoryName = Utils.GetParentDirectory(path, 1);
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    using (FileStream outputStream = File.Open(path, FileMode.Create))
                    using (Stream inputStream = response.GetResponseStream())
                    {
                        // Copies in 1024-byte chunks until Read returns 0; a 2500-byte body
                        // arrives as 1024, 1024 and 452 bytes when every read fills its buffer.
                        byte[] buffer = new byte[1024];
                        int bytesRead = inputStream.Read(buffer, 0, buffer.Length);
                        while (bytesRead > 0)
                        {
                            outputStream.Write(buffer, 0, bytesRead);
                            bytesRead = inputStream.Read(buffer, 0, buffer.Length);
                        }
                    }

                    if (isGzip)
                    {
                        // Unpacks the temporary file into finalPath and then removes the temporary
                        // file, leaving only the unpacked result.
                        Zip.UnzipFile(path, finalPath);
                        File.Delete(path);
                    }

                    // Saved only after the file is complete, so the ETag never names content that
                    // did not reach disk.
                    SaveEtagToFile(finalPath, response.Headers["Etag"]);
                    return true;
                }
                catch (Exception e)
                {
                    // Removes the target and, for gzip, the temporary file, so a failed download
                    // does not leave a partial file that LoadWithCheck would report as
                    // NotModified.
                    File.Delete(finalPath);
                    if (isGzip)
                    {
                        File.Delete(path);
                    }
                    Debug.LogError("Can't save stream to file: " + path + " " + e.Message);
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Can't save stream to file: " + path + " " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The queued work calls Load with sync set, so each work item lasts until its download and
        /// save have finished.
        /// </summary>
        public static BackgroundWork EnqueueLoad(Uri url, string path, CompleteDelegate complete)
        {
            return downloadQueue.EnqueueWork(() => Load(url, path, complete, true));
        }

        public static BackgroundWork EnqueueLoadWithEtag(Uri url, string path, CompleteDelegate complete)
        {
            return downloadQueue.EnqueueWork(() => LoadWithEtag(url, path, complete, true));
        }

        public static BackgroundWork EnqueueLoadWithCheck(Uri url, string path, CompleteDelegate complete)
        {
            return downloadQueue.EnqueueWork(() => LoadWithCheck(url, path, complete, true));
        }

        public static BackgroundWork EnqueueLoadWithDate(Uri url, string path, CompleteDelegate complete)
        {
            return downloadQueue.EnqueueWork(() => LoadWithDate(url, path, complete, true));
        }
    }
}
