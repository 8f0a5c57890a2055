// One file downloaded over HTTP into a local path, resuming what is already there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The transfer runs on a background thread; the Download coroutine watches it each frame and
/// reports the bytes on disk and the outcome on the main thread. The proxy is the default one
/// (http_proxy).
/// </summary>
public class RemoteFile
{
	public enum LoadStatus
	{
		Good,
		Interrupted
	}

	public delegate void ProgressDelegate(long bytes, string localPath);
	public delegate void CompleteDelegate(LoadStatus status, string localPath);

	/// <summary>
	/// In-app IDs that need this file; RemoteFileLoader keeps it.
	/// </summary>
	public List<string> loaderIDs = new List<string>();

	/// <summary>
	/// False for a URL that is not http(s) or once the server answered with an error status.
	/// </summary>
	public bool StatusCodeOK { get; private set; }

	private readonly string url;
	private readonly string localPath;
	private ProgressDelegate progress;
	private CompleteDelegate complete;
	private Task<bool> transfer;
	private CancellationTokenSource cancel;
	private long loadedBytes;

	public RemoteFile(string url, string localPath)
	{
		this.url = url;
		this.localPath = localPath;
		Uri uri;
		StatusCodeOK = Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
	}

	public void RegisterDelegates(ProgressDelegate progress, CompleteDelegate complete)
	{
		this.progress += progress;
		this.complete += complete;
	}

	/// <summary>
	/// A second call while the file is loading ends at once, the running one reports; a call
	/// after StopLoading waits for the stopped transfer to end and starts again.
	/// </summary>
	public IEnumerator Download()
	{
		while (transfer != null && cancel.IsCancellationRequested)
		{
			yield return null;
		}
		if (transfer != null)
		{
			yield break;
		}
		cancel = new CancellationTokenSource();
		CancellationToken token = cancel.Token;
		// The bytes already on disk are the first progress reported.
		Interlocked.Exchange(ref loadedBytes, File.Exists(localPath) ? new FileInfo(localPath).Length : 0);
		Task<bool> task = transfer = Task.Run(() => Fetch(token));
		long reported = -1;
		while (true)
		{
			bool done = task.IsCompleted;
			long bytes = Interlocked.Read(ref loadedBytes);
			if (bytes != reported && progress != null)
			{
				progress(bytes, localPath);
			}
			reported = bytes;
			if (done)
			{
				break;
			}
			yield return null;
		}
		transfer = null;
		if (complete != null)
		{
			complete(task.Result && !token.IsCancellationRequested ? LoadStatus.Good : LoadStatus.Interrupted, localPath);
		}
	}

	public void StopLoading()
	{
		if (cancel != null)
		{
			cancel.Cancel();
		}
	}

	/// <summary>
	/// Asks only for the bytes past the end of the local file; a server that sends the whole file
	/// instead overwrites it, and one that finds nothing past the end means it is complete.
	/// </summary>
	private bool Fetch(CancellationToken token)
	{
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
			long existing = Interlocked.Read(ref loadedBytes);
			using (HttpClient client = new HttpClient())
			using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
			{
				if (existing > 0)
				{
					request.Headers.Range = new RangeHeaderValue(existing, null);
				}
				using (HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead, token))
				using (token.Register(response.Dispose))
				{
					if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && existing > 0)
					{
						return true;
					}
					StatusCodeOK = response.IsSuccessStatusCode;
					if (!StatusCodeOK)
					{
						return false;
					}
					bool resumed = response.StatusCode == HttpStatusCode.PartialContent;
					if (!resumed)
					{
						Interlocked.Exchange(ref loadedBytes, 0);
					}
					using (Stream input = response.Content.ReadAsStream(token))
					using (FileStream output = new FileStream(localPath, resumed ? FileMode.Append : FileMode.Create))
					{
						byte[] buffer = new byte[64 * 1024];
						int read;
						while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
						{
							output.Write(buffer, 0, read);
							Interlocked.Add(ref loadedBytes, read);
						}
					}
					return !token.IsCancellationRequested;
				}
			}
		}
		catch (Exception)
		{
			return false;
		}
	}
}
