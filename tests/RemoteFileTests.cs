// RemoteFile downloading from the server stand-in, whole and resumed.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class RemoteFileTests : IDisposable
{
	private readonly ServerStandIn server = new ServerStandIn();
	private readonly string folder = Path.Combine(Path.GetTempPath(), "remotefile-" + Guid.NewGuid().ToString("N"));
	private readonly byte[] served = new byte[300 * 1024];
	private readonly string url;

	public RemoteFileTests()
	{
		new Random(7).NextBytes(served);
		url = server.Serve("cdn.test", "packs/pack.bin", served);
	}

	public void Dispose()
	{
		server.Dispose();
		if (Directory.Exists(folder))
		{
			Directory.Delete(folder, true);
		}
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
		string local = Path.Combine(folder, "pack.bin");
		long last = -1;
		var status = Download(new RemoteFile(url, local), bytes => last = bytes);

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
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(local, part);

		long first = -1;
		var status = Download(new RemoteFile(url, local), bytes => first = first < 0 ? bytes : first);

		Assert.Equal(RemoteFile.LoadStatus.Good, status);
		Assert.Equal(part.Concat(served.Skip(part.Length)), File.ReadAllBytes(local));
		// The first progress counts the bytes already on disk.
		Assert.Equal(part.Length, first);
	}
}
