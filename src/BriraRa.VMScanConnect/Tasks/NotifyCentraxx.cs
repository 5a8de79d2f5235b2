/*
 * Posts an XML notification about a processed whole-slide image to a configured endpoint, and
 * provides the editor for its four settings. Execute expands a slide server template into a slide
 * URL and asks that URL for a microscope URL. It renders a 100×100 JPEG thumbnail as Base64, fills
 * these values into a placeholder message loaded from resources, and posts the message with HTTP
 * Basic credentials. A failure is logged against the original file name and rethrown, and success
 * is logged only after a response has arrived. OnShow copies the arguments into the text boxes,
 * and AcceptGoBack writes them back before returning to the chain editor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using BriraRa.VMScanConnect.Resources;
using SharpAccessory;
using SharpAccessory.Collections;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.IO;
using SharpAccessory.Resources;
using SharpAccessory.VisualComponents;
using HttpUtility = System.Web.HttpUtility;

namespace BriraRa.VMScanConnect.Tasks
{
	public sealed class NotifyCentraxx : Task
	{
		/// <summary>
		/// Resource keys take the form "NotifyCentraxx.&lt;member&gt;" for lookup in
		/// Internals.Strings.
		/// </summary>
		private const string DefaultText = nameof(NotifyCentraxx) + "." + nameof(DefaultText);
		private const string SlideServer = nameof(NotifyCentraxx) + "." + nameof(SlideServer);
		private const string Centraxx = nameof(NotifyCentraxx) + "." + nameof(Centraxx);
		private const string Password = nameof(NotifyCentraxx) + "." + nameof(Password);
		private const string Username = nameof(NotifyCentraxx) + "." + nameof(Username);
		private const string Success = nameof(NotifyCentraxx) + "." + nameof(Success);
		private const string Accept = nameof(NotifyCentraxx) + "." + nameof(Accept);
		private const string Cancel = nameof(NotifyCentraxx) + "." + nameof(Cancel);
		
		private TextBox tbSlideServer;
		private Label lblSlideServer;

		#region ToolButtons
		private ToolButton tbAccept;
		private ToolButton tbCancel;
		#endregion
		private TextBox tbCentraxx;
		private TextBox tbPassword;
		private TextBox tbUsername;

		private Label lblWatermark;
		private Label lblCentraxx;
		private Label lblPassword;
		private Label lblUsername;
		private Panel pnlClient;
		
		/// <summary>
		/// Set only by OnShow, and written back by AcceptGoBack; it is null until OnShow receives a
		/// collection.
		/// </summary>
		private KeyValueCollection arguments;

		public NotifyCentraxx()
		{
			Icon = TangoIconSet.LoadIcon(TangoIcon.PreferencesDesktopNetworkingLight);
			Name = Internals.Strings[DefaultText];
			Control.DockPadding.All = (int)(
				3 * VisualComponent.OptimalScalingFactor);

			#region ToolButtons
			tbCancel = new ToolButton();
			tbCancel.Image = SharpAccessoryIconSet.LoadIcon(
				SharpAccessoryIcon.Cancel);
			tbCancel.Text = Internals.Strings[Cancel];
			tbCancel.Click += (sender, e) =>
			{
				ShowPlugin("ChainEditor");
			};

			tbAccept = new ToolButton();
			tbAccept.Image = SharpAccessoryIconSet.LoadIcon(
				SharpAccessoryIcon.Accept);
			tbAccept.Text = Internals.Strings[Accept];
			tbAccept.Click += (sender, e) =>
			{
				AcceptGoBack();
			};
			#endregion

			pnlClient = new Panel();
			pnlClient.BorderStyle = BorderStyle.FixedSingle;
			pnlClient.BackColor = Color.White;
			pnlClient.Dock = DockStyle.Fill;
			pnlClient.Parent = Control;

			lblCentraxx = new Label();
			lblCentraxx.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			// The rows sit 50 pixels apart (label at 24, 74 and 124, with its box 16 pixels
			// lower), in unscaled pixels.
			lblCentraxx.SetBounds(18, 24, pnlClient.ClientSize.Width - 36, 15);
			lblCentraxx.Text = Internals.Strings[Centraxx];
			lblCentraxx.Parent = pnlClient;

			tbCentraxx = new TextBox();
			tbCentraxx.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbCentraxx.SetBounds(20, 40, pnlClient.ClientSize.Width - 40, 20);
			tbCentraxx.Parent = pnlClient;

			lblSlideServer = new Label();
			lblSlideServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblSlideServer.SetBounds(18, 74, pnlClient.ClientSize.Width - 36, 15);
			lblSlideServer.Text = Internals.Strings[SlideServer];
			lblSlideServer.Parent = pnlClient;

			tbSlideServer = new TextBox();
			tbSlideServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbSlideServer.SetBounds(20, 90, pnlClient.ClientSize.Width - 40, 20);
			tbSlideServer.Parent = pnlClient;

			lblUsername = new Label();
			lblUsername.Text = Internals.Strings[Username];
			// The user name and password share a row, at x 20 and x 180, each 150 pixels wide and
			// not anchored.
			lblUsername.SetBounds(18, 124, 152, 15);
			lblUsername.Parent = pnlClient;

			tbUsername = new TextBox();
			tbUsername.SetBounds(20, 140, 150, 20);
			tbUsername.Parent = pnlClient;

			lblPassword = new Label();
			lblPassword.Text = Internals.Strings[Password];
			lblPassword.SetBounds(178, 124, 152, 15);
			lblPassword.Parent = pnlClient;

			tbPassword = new TextBox();
			tbPassword.SetBounds(180, 140, 150, 20);
			// Only the display is masked; the value goes into the arguments collection as typed.
			tbPassword.PasswordChar = '*';
			tbPassword.Parent = pnlClient;

			lblWatermark = new Label();
			lblWatermark.Padding = new Padding((int)(10 *
				VisualComponent.OptimalScalingFactor));
			lblWatermark.Text = Internals.Strings[DefaultText];
			lblWatermark.Font = new Font("Microsoft Sans Serif", 36);
			lblWatermark.TextAlign = ContentAlignment.BottomRight;
			lblWatermark.ForeColor = Color.LightGray;
			lblWatermark.Dock = DockStyle.Fill;
			// Added last, the watermark sits at the back of the z-order, so the fields stay
			// visible over it.
			lblWatermark.Parent = pnlClient;
		}

		public override void EditArguments(ProcessingStep processingStep)
		{
			Text = processingStep.Name;
			// The step's argument collection reaches OnShow as e.Argument.
			ShowPlugin(GetType().FullName, processingStep.Arguments);
		}

		public override void Execute(TaskExecutionParams p)
		{
			string filename;

			try
			{
				// The file name is used only as the log subject; a bad path is logged against the
				// image path instead.
				filename = new FileInfo(p.Process.OriginalFilename).Name;
			}
			catch (Exception ex)
			{
				p.Process.Log.Append(p.Process.Wsi, p.Name, Log.Error, ex.Message);
				throw ex;
			}

			try
			{
				string slideServer = p.Arguments["SlideServer"];
				string centraxx = p.Arguments["Centraxx"];
				string username = p.Arguments["Username"];
				string password = p.Arguments["Password"];
				string slideUrl = GetSlideUrl(p.Process.Wsi, slideServer, p.Process.Timestamp);
				string thumbnail = GetThumbnail(p.Process.Wsi, new Size(100, 100));
				// The second network call depends on the slide URL from the first step.
				string microscopeUrl = GetMicroscopeUrl(slideUrl);

				// Placeholders are replaced one after another across the whole text, so a value
				// inserted earlier that contains a later placeholder word would also be replaced.
				string nvs = Internals.Resources.LoadAsText(
					InternalResource.NewVirtualSlideMessage);

				// The URLs and the sample name are HTML-encoded so that characters such as '&' do
				// not break the XML; the GUID and the Base64 thumbnail contain no such characters.
				nvs = nvs.Replace("MICROSCOPEURL", HttpUtility.HtmlEncode(
					microscopeUrl));
				nvs = nvs.Replace("SAMPLEID", HttpUtility.HtmlEncode(
					Io.GetNameFromFilename(p.Process.Wsi)));
				nvs = nvs.Replace("SLIDEURL", HttpUtility.HtmlEncode(slideUrl));
				// A new GUID is made on each run, so a repeated run sends a different message id.
				nvs = nvs.Replace("MESSAGEID", Guid.NewGuid().ToString());
				nvs = nvs.Replace("THUMBNAIL", thumbnail);

				// ContentLength must be the byte count, which differs from the character count for
				// non-ASCII text; for example, "ä" takes 2 bytes in UTF-8.
				byte[] bytes = Encoding.UTF8.GetBytes(nvs);

				// Basic authentication carries the Base64 of the UTF-8 text "username:password".
				string auth = "Basic " + Convert.ToBase64String(
					Encoding.UTF8.GetBytes(username + ":" + password));

				var webRequest = WebRequest.Create(centraxx);
				webRequest.Headers.Add(HttpRequestHeader.Authorization, auth);
				webRequest.ContentType = "application/xml";
				webRequest.ContentLength = bytes.Length;
				webRequest.Method = "POST";

				// Closing the stream completes the request body before the response is read.
				using (Stream requestStream = webRequest.GetRequestStream())
				{
					requestStream.Write(bytes, 0, bytes.Length);
				}

				// For HTTP error statuses, GetResponse throws WebException, which the catch logs;
				// Close releases the connection.
				webRequest.GetResponse().Close();
			}
			catch (Exception ex)
			{
				p.Process.Log.Append(filename, p.Name, Log.Error, ex.Message);
				throw ex;
			}

			p.Process.Log.Append(filename, p.Name, Log.Ok, Internals.Strings[Success]);
		}

		protected override void OnShow(ShowEventArgs e)
		{
			base.OnShow(e);

			if (e.Argument is KeyValueCollection)
			{
				arguments = (KeyValueCollection)e.Argument;

				// Each missing key shows as an empty box, so Accept stores it as an empty string.
				if (arguments.ContainsKey("Centraxx"))
					tbCentraxx.Text = arguments["Centraxx"];
				else
					tbCentraxx.Text = "";
				if (arguments.ContainsKey("SlideServer"))
					tbSlideServer.Text = arguments["SlideServer"];
				else
					tbSlideServer.Text = "";
				if (arguments.ContainsKey("Username"))
					tbUsername.Text = arguments["Username"];
				else
					tbUsername.Text = "";
				if (arguments.ContainsKey("Password"))
					tbPassword.Text = arguments["Password"];
				else
					tbPassword.Text = "";
			}
		}

		protected override ToolButton[] GetToolButtons()
		{	// return tool buttons
			return new ToolButton[]
			{
				tbCancel,
				tbAccept
			};
		}

		private void AcceptGoBack()
		{	// save arguments
			if (arguments != null)
			{
				arguments["SlideServer"] = tbSlideServer.Text;
				arguments["Centraxx"] = tbCentraxx.Text;
				arguments["Password"] = tbPassword.Text;
				arguments["Username"] = tbUsername.Text;
			}
			ShowPlugin("ChainEditor");
		}

		/// <summary>
		/// The option is added with '&amp;', so it forms a valid query only when slideUrl already
		/// has a '?' part. The whole response body, untrimmed, is returned as the URL.
		/// </summary>
		private string GetMicroscopeUrl(string slideUrl)
		{
			WebClient wc = new WebClient();
			string url;

			using (wc)
				url = wc.DownloadString(slideUrl + "&opt=getmicroscopeurl");

			return url;
		}

		/// <summary>
		/// The path below the parent folder fills %wsi%. For example, parent "D:\scans" and file
		/// "D:\scans\case7\A.svs" give "case7\A.svs". %month% and %day% are zero-padded ("03"),
		/// %year% is written in full, and %user% is the current Windows user name.
		/// </summary>
		private string GetSlideUrl(string filename, string slideServer, DateTime timestamp)
		{
			string parentPath = WsiIo.GetParentPath(filename);
			string relativePath;
			// The +1 skips the separator after the parent path; a file no longer than that path
			// gets an empty relative path.
			if (filename.Length > parentPath.Length)
				relativePath = filename.Substring(parentPath.Length + 1);
			else
				relativePath = "";

			// Any leading or trailing separator that is left over is removed, so the URL does not
			// get a stray slash.
			if (Io.StartsWithPathSeparator(relativePath))
				relativePath = relativePath.Substring(1);
			if (Io.EndsWithPathSeparator(relativePath))
				relativePath = relativePath.Substring(0, relativePath.Length - 1);

			return slideServer
				.Replace("%wsi%", relativePath)
				.Replace("%month%", timestamp.Month.ToString("00"))
				.Replace("%day%", timestamp.Day.ToString("00"))
				.Replace("%year%", timestamp.Year.ToString())
				.Replace("%user%", Environment.UserName);
		}

		/// <summary>
		/// The navigator receives the slide size and the target size; after Goto(0), its source and
		/// destination rectangles give the slide region to read and the output size, both truncated
		/// to whole pixels.
		/// </summary>
		private string GetThumbnail(string filename, Size size)
		{
			var vs = new SharpAccessory.CognitionMaster.WholeSlideImageSupport.BriraRa.WholeSlideImageFile(filename);
			var navigator = new ImageBoxNavigator() {
			   ImageSize = vs.Size,
			    ClientSize = size };
			navigator.Goto(0);
			var region = Rectangle.Truncate(navigator.SrcRectangle);
			var destinationSize = Size.Truncate(navigator.DstRectangle.Size);

			Bitmap bitmap;
			// The slide file is disposed as soon as the region has been read.
			using (vs)
				bitmap = vs.GetImagePart(new SharpAccessory.CognitionMaster.WholeSlideImageSupport.WsiRect(0, region, destinationSize));

			byte[] jpeg;
			// The bitmap is encoded as JPEG at quality 100 and then disposed; the Base64 text is
			// inserted into the XML without further encoding.
			using (bitmap)
				jpeg = VisualComponent.ImageToJpeg(bitmap, 100);

			return Convert.ToBase64String(jpeg);
		}
	}
}
