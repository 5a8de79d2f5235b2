// Stands in for the Centraxx lab system NotifyCentraxx posts its new-virtual-slide XML message to.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Servers
{
	public class Centraxx : Server
	{
		private readonly string credentials;
		private readonly string inboxFolder;

		public Centraxx(int port, string user, string password, string inboxFolder) : base(port, "POST")
		{
			credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
			this.inboxFolder = inboxFolder;
		}

		protected override string Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (request.Headers["Authorization"] != credentials)
			{
				response.StatusCode = 401;
				response.AddHeader("WWW-Authenticate", "Basic");
				return "wrong credentials";
			}

			string xml = ReadBody(request);
			try
			{
				new XmlDocument().LoadXml(xml);
			}
			catch (XmlException ex)
			{
				response.StatusCode = 400;
				return ex.Message;
			}

			Directory.CreateDirectory(inboxFolder);
			string file = Path.Combine(inboxFolder, Guid.NewGuid() + ".xml");
			File.WriteAllText(file, xml, new UTF8Encoding(false));
			Console.WriteLine("centraxx message saved to " + file);
			return "saved";
		}
	}
}
