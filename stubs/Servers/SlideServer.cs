// Stands in for the slide server NotifyCentraxx asks for a slide's microscope (viewer) URL.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Servers
{
	public class SlideServer : Server
	{
		private readonly string slideFolder;

		public SlideServer(int port, string slideFolder) : base(port, "GET")
		{
			this.slideFolder = slideFolder;
		}

		protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string wsi = request.QueryString["wsi"];
			if (request.QueryString["opt"] != "getmicroscopeurl" || string.IsNullOrEmpty(wsi) || !Exists(wsi))
			{
				response.StatusCode = 404;
				return null;
			}
			response.ContentType = "text/plain; charset=utf-8";
			return Url + "viewer?slide=" + Uri.EscapeDataString(wsi);
		}

		private bool Exists(string wsi)
		{	// file name or path relative to the slide folder, in the folder or its subfolders
			string name = "/" + wsi.Replace('\\', '/').TrimStart('/');
			return Directory.Exists(slideFolder) && Directory
				.EnumerateFiles(slideFolder, "*", SearchOption.AllDirectories)
				.Any(f => ("/" + f.Substring(slideFolder.Length).Replace('\\', '/').TrimStart('/')).EndsWith(name, StringComparison.Ordinal));
		}
	}
}
