// Stands in for the DSS (digital slide server) DssIndexing posts slide paths to for indexing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace Servers
{
	public class Dss : Server
	{
		private readonly string token;
		private readonly List<string> index = new List<string>();

		public Dss(int port, string token) : base(port, "POST")
		{
			this.token = token;
		}

		// snapshot of the indexed paths, in order
		public IReadOnlyList<string> Index
		{
			get
			{
				lock (index)
					return index.ToArray();
			}
		}

		protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (request.QueryString["autologin"] != token)
			{
				response.StatusCode = 401;
				return "wrong token";
			}

			string path = HttpUtility.ParseQueryString(ReadBody(request))["Path"];
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				response.StatusCode = 500;
				return "no file at " + path;
			}

			lock (index)
				index.Add(path);
			Console.WriteLine("indexed " + path);
			return "indexed";
		}
	}
}
