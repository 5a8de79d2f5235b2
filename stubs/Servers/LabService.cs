// Stands in for the lab service NexusRequestStain asks for a slide's staining (GET <base>/Slide/<id>).
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Servers
{
	public class LabService : Server
	{
		private readonly string stainsFile;

		public LabService(int port, string stainsFile) : base(port, "GET")
		{
			this.stainsFile = stainsFile;
		}

		protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath;
			if (!path.StartsWith("/Slide/", StringComparison.Ordinal))
			{
				response.StatusCode = 404;
				return null;
			}

			string id = Uri.UnescapeDataString(path.Substring("/Slide/".Length));
			response.ContentType = "application/json; charset=utf-8";
			foreach (string line in File.Exists(stainsFile) ? File.ReadAllLines(stainsFile) : new string[0])
			{
				string[] parts = line.Split(new[] { ';' }, 2);
				if (parts.Length == 2 && parts[0].Trim() == id)
					return "{\"Id\":" + Json(id) + ",\"Staining\":" + Json(parts[1].Trim()) + "}";
			}
			return "{\"Id\":null,\"Staining\":null}";
		}

		private static string Json(string value)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in value)
			{
				if (c == '"' || c == '\\')
					sb.Append('\\').Append(c);
				else if (c < ' ')
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			return sb.Append('"').ToString();
		}
	}
}
