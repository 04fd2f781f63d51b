/*
 * Serves HTTP on a loopback port chosen by the OS, answering each request path through the given
 * function on a background thread, where a null answer becomes a 404. Dispose closes the listener,
 * and the exception this causes in the waiting loop ends the thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Game.Tests
{
	/// <summary>A server on a free loopback port answering each path from a function (null: 404), for answers the servers' stand-in never gives.</summary>
	public sealed class TestServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		public readonly string m_url;

		public static readonly byte[] BLANK_PNG = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Servers", "data", "blank.png"));
		public static byte[] utf8(string s) { return Encoding.UTF8.GetBytes(s); }

		public TestServer(Func<string, byte[]> answer)
		{
			// Port 0 lets the OS pick a free loopback port. The probe is stopped at once so that
			// HttpListener can bind the same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			m_url = "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// HttpListener prefixes must end with a slash. This one matches every path on the
			// port.
			m_listener.Prefixes.Add(m_url + "/");
			m_listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						// This blocks until a request arrives. Once Dispose closes the listener it
						// throws, and the empty catch ends the loop.
						HttpListenerContext c = m_listener.GetContext();
						// Only the path reaches the function, so the query string and the HTTP
						// method never change the answer.
						byte[] body = answer(c.Request.Url.AbsolutePath);
						// A non-null body gets no explicit status, so it goes out as 200.
						if (body == null) c.Response.StatusCode = 404;
						else c.Response.OutputStream.Write(body);
						c.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public void Dispose() { m_listener.Close(); }
	}
}
