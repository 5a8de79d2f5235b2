/*
 * Renames a whole-slide image and its connected files by inserting a staining name fetched from a
 * lab web service, and lets the user edit that service's address. Execute takes the part of the
 * original file name before the first dot as the id and requests "<LabService>/Slide/<id>". It
 * rejects the id when the reply's Id reads null, moves each connected file whose path below the
 * image's parent folder contains the id so that the id becomes "id stain", deletes emptied
 * connected folders, and rewrites the process's image path by the same rule. The editor shares one
 * arguments collection: OnShow fills the text box from it and Accept writes the text back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using SharpAccessory;
using SharpAccessory.Collections;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.IO;
using SharpAccessory.Resources;
using SharpAccessory.VisualComponents;

namespace BriraRa.VMScanConnect.Tasks
{
	public sealed class NexusRequestStain : Task
	{
		/// <summary>
		/// Resource keys take the form "NexusRequestStain.&lt;member&gt;" for lookup in
		/// Internals.Strings; BadId is formatted with the id and Success with the file count.
		/// </summary>
		private const string DefaultText = nameof(NexusRequestStain) + "." + nameof(DefaultText);
		private const string LabService = nameof(NexusRequestStain) + "." + nameof(LabService);
		private const string Success = nameof(NexusRequestStain) + "." + nameof(Success);
		private const string Accept = nameof(NexusRequestStain) + "." + nameof(Accept);
		private const string Cancel = nameof(NexusRequestStain) + "." + nameof(Cancel);
		private const string BadId = nameof(NexusRequestStain) + "." + nameof(BadId);

		private TextBox tbLabService;
		private Label lblLabService;

		#region ToolButtons
		private ToolButton tbAccept;
		private ToolButton tbCancel;
		#endregion

		private Label lblWatermark;
		private Panel pnlClient;

		/// <summary>
		/// Set only by OnShow, and written back by AcceptGoBack, so editing saves nothing unless
		/// OnShow received a collection first.
		/// </summary>
		private KeyValueCollection arguments;

		public NexusRequestStain()
		{
			Icon = TangoIconSet.LoadIcon(TangoIcon.BookmarkNewNewLight);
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

			lblLabService = new Label();
			lblLabService.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			// Fixed pixel bounds leave 18 pixels on each side of the panel, and the Right anchor
			// keeps that margin as the panel resizes.
			lblLabService.SetBounds(18, 24, pnlClient.ClientSize.Width - 36, 15);
			lblLabService.Text = Internals.Strings[LabService];
			lblLabService.Parent = pnlClient;

			tbLabService = new TextBox();
			tbLabService.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			// The position is scaled, e.g. a factor of 1.5 gives Left 30 and Top 60.
			tbLabService.Left = (int)(20 * VisualComponent.OptimalScalingFactor);
			tbLabService.Top = (int)(40 * VisualComponent.OptimalScalingFactor);
			tbLabService.BorderStyle = BorderStyle.FixedSingle;
			tbLabService.Dock = DockStyle.None;
			tbLabService.Parent = pnlClient;

			lblWatermark = new Label();
			lblWatermark.Padding = new Padding((int)(10 *
				VisualComponent.OptimalScalingFactor));
			lblWatermark.Text = Internals.Strings[DefaultText];
			lblWatermark.Font = new Font("Microsoft Sans Serif", 36);
			lblWatermark.TextAlign = ContentAlignment.BottomRight;
			lblWatermark.ForeColor = Color.LightGray;
			lblWatermark.Dock = DockStyle.Fill;
			// Added last, the watermark sits at the back of the z-order, so the label and text box
			// stay visible over it.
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
			string path, oldPath, newPath;
			string[] files, dirs;
			string name;
			string id;
			string stain;
			KeyValuePair[] pairs;
			string url;

			try
			{
				// Only the file name with its extension is kept; a bad path is logged against the
				// image path and rethrown.
				name = new FileInfo(p.Process.OriginalFilename).Name;
			}
			catch (Exception ex)
			{
				p.Process.Log.Append(p.Process.Wsi, p.Name, Log.Error, ex.Message);
				throw ex;
			}

			// For example, "S123.A.svs" gives the id "S123".
			id = GetId(name);

			try
			{
				url = p.Arguments["LabService"];
				pairs = ExecuteRequest(url, id);

				// FindValue throws KeyNotFoundException when Id is absent; the catch below logs it
				// the same way as a rejected id.
				if (FindValue(pairs, "Id").Equals("null",
					StringComparison.CurrentCultureIgnoreCase))
					throw new ArgumentException(Internals.Strings[BadId, id]);

				stain = FindValue(pairs, "Staining");
				// Characters not allowed in file names become '_', because the stain becomes part
				// of the new paths.
				stain = Io.MakeStringSafeForFilename(stain, '_');

				dirs = WsiIo.GetConnectedDirectories(p.Process.Wsi);
				files = WsiIo.GetConnectedFiles(p.Process.Wsi);
				path = WsiIo.GetParentPath(p.Process.Wsi);

				// Files outside the parent path, or without the id, keep their path and are not
				// moved.
				for (int i = 0; i < files.Length; i++)
				{
					oldPath = files[i];
					newPath = GetNewPath(oldPath, path, id, stain);

					if (!newPath.Equals(oldPath, StringComparison.CurrentCultureIgnoreCase))
					{
						// The target folder is created first, because the id may also occur in
						// folder names, which produces folders that do not yet exist.
						Directory.CreateDirectory(new FileInfo(newPath).Directory.FullName);
						File.Move(oldPath, newPath);
					}
				}
			}
			catch (Exception ex)
			{
				// After an error, the cleanup and the image path update are skipped, and files
				// already moved stay moved.
				p.Process.Log.Append(name, p.Name, Log.Error, ex.Message);
				throw ex;
			}

			// Only folders that still exist and hold no top-level files are removed; a folder with
			// subfolders fails Directory.Delete and is logged as a warning.
			for (int i = 0; i < dirs.Length; i++)
			{   // clean-up
				string dir = dirs[i];
				try
				{
					if (!Directory.Exists(dir))
						continue;
					if (Directory.GetFiles(dir, "*.*").Length != 0)
						continue;
					Directory.Delete(dir);

				}
				catch (Exception ex)
				{
					p.Process.Log.Append(name, p.Name, Log.Warning, ex.Message);
				}
			}

			// The image path is rewritten by the same rule, so the process follows the moved
			// image.
			path = GetNewPath(p.Process.Wsi, path, id, stain);
			p.Process.Wsi = path;

			// The count is the number of connected files, including any that were not moved.
			p.Process.Log.Append(name, p.Name, Log.Ok, Internals.Strings[
				Success, files.Length]);
		}

		protected override void OnShow(ShowEventArgs e)
		{
			base.OnShow(e);

			// For any other argument, the previous collection and text stay as they were.
			if (e.Argument is KeyValueCollection)
			{
				arguments = (KeyValueCollection)e.Argument;

				if (arguments.ContainsKey("LabService"))
					tbLabService.Text = arguments["LabService"];
				else
					tbLabService.Text = "";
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
		{   // save arguments
			if (arguments != null)
				arguments["LabService"] = tbLabService.Text;
			ShowPlugin("ChainEditor");
		}

		private KeyValuePair[] ExecuteRequest(string url, string id)
		{   // format url
			// Both "svc" and "svc/" become "svc/Slide/S123"; the id is appended as it is, without
			// escaping.
			if (url.EndsWith("/"))
				url = url + "Slide/" + id;
			else
				url = url + "/Slide/" + id;

			// request data
			var wc = new WebClient();
			string response;

			using (wc)
				response = wc.DownloadString(url);

			return new KeyValueParser().Parse(response);
		}

		/// <summary>
		/// This is a linear search with case-sensitive key comparison that returns the first match
		/// and throws when the key is absent.
		/// </summary>
		private string FindValue(KeyValuePair[] pairs, string name)
		{
			for (int i = 0; i < pairs.Length; i++)
			{
				KeyValuePair p = pairs[i];
				if (p.Key == name)
					return p.Value;
			}
			throw new KeyNotFoundException(name);
		}

		private string GetId(string name)
		{
			int i = name.IndexOf('.');
			if (i == -1)
				return name;
			else
				return name.Substring(0, i);
		}

		/// <summary>
		/// Only the part after parentPath is changed, and every occurrence of the id there is
		/// replaced. For example, parentPath "D:\in", file "D:\in\S123\S123.svs", id "S123" and
		/// stain "HE" give "D:\in\S123 HE\S123 HE.svs". The prefix test ignores case, but Replace
		/// is case-sensitive.
		/// </summary>
		private string GetNewPath(string filename, string parentPath, string id, string stain)
		{
			if (!filename.StartsWith(parentPath, StringComparison.CurrentCultureIgnoreCase))
				return filename;

			string s = filename.Substring(parentPath.Length);
			s = s.Replace(id, id + " " + stain);
			filename = parentPath + s;

			return filename;
		}
	}
}
