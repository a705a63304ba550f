using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

// Tests share DefaultProxy's static state, the wininet store setting and one local web server.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// A web server on 127.0.0.1 (also a proxy: it answers absolute URIs too). Its port is fixed
// because the test settings (Solveto.Tests.dll.config) point the web services at it.
static class Web
{
	public const string Root = "http://127.0.0.1:18005/";
	public class Reply { public int Status = 200; public string Type = "text/html"; public byte[] Body = new byte[0]; public string Headers = ""; }
	public static readonly Dictionary<string, Reply> Routes = new Dictionary<string, Reply>();
	public static readonly List<string> Requests = new List<string>();	// request line, headers and body

	static Web()
	{
		var listener = new TcpListener(IPAddress.Loopback, 18005);
		listener.Start();
		new Thread(() => { for (;;) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
	}

	public static void Add(string path, string type, string body, Encoding enc = null, int status = 200, string headers = "")
	{
		lock (Routes) Routes[path] = new Reply { Status = status, Type = type, Body = (enc ?? Encoding.UTF8).GetBytes(body), Headers = headers };
	}

	static void Serve(TcpClient client)
	{
		using (client)
		{
			var s = client.GetStream();
			var head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n")) { int b = s.ReadByte(); if (b < 0) return; head.Append((char)b); }
			string text = head.ToString();
			var len = text.Split('\n').FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
			var body = new byte[len == null ? 0 : int.Parse(len.Substring(15).Trim())];
			for (int n = 0; n < body.Length; ) n += s.Read(body, n, body.Length - n);
			text += Encoding.UTF8.GetString(body);
			lock (Requests) Requests.Add(text);
			string target = text.Split(' ')[1], path = target.StartsWith("/") ? target : new Uri(target).AbsolutePath;
			Reply r;
			lock (Routes) if (!Routes.TryGetValue(path, out r)) r = new Reply { Status = 404 };
			var w = Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 {0} X\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n{3}\r\n", r.Status, r.Type, r.Body.Length, r.Headers));
			s.Write(w, 0, w.Length);
			s.Write(r.Body, 0, r.Body.Length);
		}
	}
}

static class Ui
{
	// Shows a modal dialog through show(); act runs on the dialog once it is up.
	public static T Modal<T>(Func<T> show, Action<Form> act)
	{
		var timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (s, e) => {
			var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
			if (form == null) return;
			timer.Stop();
			act(form);
		};
		timer.Start();
		try { return show(); } finally { timer.Stop(); }
	}

	public static T Find<T>(Control parent, string name) where T : Control
	{
		return (T)parent.Controls.Find(name, true)[0];
	}

	// The wininet stand-in keeps its offline flag, URL cache and cookies in a folder of the tests' own.
	public static void UseTempWininetStore()
	{
		if (Environment.GetEnvironmentVariable("W32STUB_WININET") != null)
			return;
		string store = Path.Combine(Path.GetTempPath(), "solveto-wininet-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable("W32STUB_WININET", store);
		AppDomain.CurrentDomain.DomainUnload += (s, e) => { if (Directory.Exists(store)) Directory.Delete(store, true); };
	}

	// Runs a message loop (a modal one, which also raises Application.Idle) until done() holds or 5 s pass.
	public static void RunUntil(Func<bool> done)
	{
		var end = DateTime.Now.AddSeconds(5);
		using (var loop = new Form { ShowInTaskbar = false, Size = new System.Drawing.Size(1, 1) })
		using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
		{
			timer.Tick += (s, e) => { if (done() || DateTime.Now > end) { timer.Stop(); loop.Close(); } };
			timer.Start();
			loop.ShowDialog();
		}
	}
}
