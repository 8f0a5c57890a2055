// Test helper: runs the server stand-in (stubs/Server) on a content folder of the test's own, and
// points the program's web requests at it as http_proxy does.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class ServerStandIn : IDisposable
{
	public readonly string Content = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
	private readonly Process server;

	public ServerStandIn()
	{
		Directory.CreateDirectory(Content);
		ProcessStartInfo start = new ProcessStartInfo("dotnet");
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
		start.ArgumentList.Add("0");
		start.ArgumentList.Add(Content);
		start.RedirectStandardOutput = true;
		server = Process.Start(start);
		string proxy = "http://127.0.0.1:" + server.StandardOutput.ReadLine().Substring("port ".Length);
		// The server prints a line a request: read on, so its output never fills up.
		System.Threading.Tasks.Task.Run(() => server.StandardOutput.ReadToEnd());
		HttpClient.DefaultProxy = new WebProxy(proxy);
		WebRequest.DefaultWebProxy = new WebProxy(proxy);
	}

	// Puts a file at http://host/path.
	public string Serve(string host, string path, byte[] data)
	{
		string file = Path.Combine(Content, host, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, data);
		return "http://" + host + "/" + path;
	}

	public void Dispose()
	{
		server.Kill();
		server.Dispose();
		Directory.Delete(Content, true);
	}
}
