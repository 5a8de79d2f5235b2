// Stands in for what the four outside servers share: an HTTP server on 127.0.0.1:<port>.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
	public abstract class Server : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string method;

		protected Server(int port, string method)
		{
			this.method = method;
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public string Url { get; }

		public static int FreePort()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return port;
		}

		public void Dispose()
		{
			listener.Close();
		}

		// called for requests with the server's method; sets the status (200 unless changed), returns the body
		protected abstract string Handle(HttpListenerRequest request, HttpListenerResponse response);

		protected static string ReadBody(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return reader.ReadToEnd().TrimStart('\uFEFF');
		}

		private void Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{	// stopped by Dispose
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			string text = null;
			try
			{
				if (context.Request.HttpMethod == method)
					text = Handle(context.Request, response);
				else
					response.StatusCode = 404;
			}
			catch (Exception ex)
			{
				response.StatusCode = 500;
				text = ex.Message;
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
			catch (Exception)
			{	// client went away
				response.Abort();
			}
		}
	}
}
