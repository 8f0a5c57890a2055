// RemoteFile downloading from the server stand-in, whole and resumed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

public class RemoteFileTests : IDisposable
{
	private const string Url = "http://cdn.test/packs/pack.bin";
	private readonly string folder = Path.Combine(Path.GetTempPath(), "remotefile-" + Guid.NewGuid().ToString("N"));
	private readonly byte[] served = new byte[300 * 1024];
	private readonly Process server;

	public RemoteFileTests()
	{
		new Random(7).NextBytes(served);
		string content = Path.Combine(folder, "content");
		Directory.CreateDirectory(Path.Combine(content, "cdn.test", "packs"));
		File.WriteAllBytes(Path.Combine(content, "cdn.test", "packs", "pack.bin"), served);

		ProcessStartInfo start = new ProcessStartInfo("dotnet");
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
		start.ArgumentList.Add("0");
		start.ArgumentList.Add(content);
		start.RedirectStandardOutput = true;
		server = Process.Start(start);
		string port = server.StandardOutput.ReadLine().Substring("port ".Length);
		// What http_proxy does for the program.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
	}

	public void Dispose()
	{
		server.Kill();
		server.Dispose();
		Directory.Delete(folder, true);
	}

	// Resumes the coroutine once a frame, as the engine does, until it ends.
	private static RemoteFile.LoadStatus? Download(RemoteFile file, Action<long> progress)
	{
		RemoteFile.LoadStatus? status = null;
		file.RegisterDelegates((bytes, path) => progress(bytes), (result, path) => status = result);
		var coroutine = file.Download();
		while (coroutine.MoveNext())
		{
			Thread.Sleep(16);
		}
		return status;
	}

	[Fact]
	public void DownloadsTheWholeFile()
	{
		string local = Path.Combine(folder, "local", "pack.bin");
		long last = -1;
		var status = Download(new RemoteFile(Url, local), bytes => last = bytes);

		Assert.Equal(RemoteFile.LoadStatus.Good, status);
		Assert.Equal(served, File.ReadAllBytes(local));
		Assert.Equal(served.Length, last);
	}

	[Fact]
	public void ResumesAPartialFile()
	{
		// The local part differs from the served one, so the result shows that only the rest was
		// fetched and appended.
		string local = Path.Combine(folder, "pack.bin");
		byte[] part = new byte[1000];
		File.WriteAllBytes(local, part);

		var status = Download(new RemoteFile(Url, local), bytes => { });

		Assert.Equal(RemoteFile.LoadStatus.Good, status);
		Assert.Equal(part.Concat(served.Skip(part.Length)), File.ReadAllBytes(local));
	}
}
