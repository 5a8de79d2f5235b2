/*
 * Shows an application's Log as a list with five columns (time, slide, source, status and message)
 * and keeps it current while visible. OnShow subscribes to the log's Changed event when its
 * argument is an Application. OnHide unsubscribes and empties the list. Each change rebuilds every
 * row through ShowLog on the UI thread. OnLoad reads the column widths and the sort column and
 * order from the plugin Configuration, and OnRelease writes them back. The Ok button switches to
 * the plugin named ScanConnect, and the Clear button empties the shown log.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SharpAccessory;
using SharpAccessory.GenericBusinessClient;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.VisualComponents;
using SharpAccessory.Resources;

namespace BriraRa.VMScanConnect
{
	public sealed class LogViewer : Plugin
	{
		private const string Message  = "LogViewer.Message";
		private const string Source   = "LogViewer.Source";
		private const string Status   = "LogViewer.Status";
		private const string Clear    = "LogViewer.Clear";
		private const string Slide    = "LogViewer.Slide";
		private const string Name     = "LogViewer.Name";
		private const string Time     = "LogViewer.Time";
		private const string Ok       = "LogViewer.Ok";
		
		private ListViewItemSorter sorter;
		private ColumnHeader chMessage;
		private ColumnHeader chSource;
		private ColumnHeader chStatus;
		private ColumnHeader chSlide;
		private ColumnHeader chTime;
		private ToolButton tbClear;
		private ToolButton tbOk;
		private ListViewEx lv;
		/// <summary>
		/// The application whose log is shown. It is null while hidden or when shown without an
		/// Application argument, and then ShowLog and ClearLog do nothing.
		/// </summary>
		private Application application;
		
		public LogViewer()
		{
			this.Text = Internals.Strings[Name];
			this.Control.DockPadding.All = (int) (3*VisualComponent.OptimalScalingFactor);
			
			this.tbOk = new ToolButton();
			this.tbOk.Image = SharpAccessoryIconSet.LoadIcon (SharpAccessoryIcon.OkTransparent16);
			this.tbOk.Text = Internals.Strings [LogViewer.Ok];
			this.tbOk.Click +=
				delegate
				{
					this.ShowPlugin ("ScanConnect");
				};
			
			this.tbClear = new ToolButton();
			this.tbClear.Image = TangoIconSet.LoadIcon (TangoIcon.ActionsEditClearTransparent16);
			this.tbClear.Text = Internals.Strings [LogViewer.Clear];
			this.tbClear.Click +=
				delegate
				{
					this.ClearLog (this.application);
				};
			
			this.sorter = new ListViewItemSorter();
			this.sorter.SortOrder = SortOrder.Ascending;
			// ShowLog stores each entry's DateTime in the Tag of the first cell, which is the
			// column sorted by default.
			this.sorter.UseTags = true;
			this.sorter.Column = 0;
			
			this.lv = new ListViewEx();
			this.lv.SmallImageList = this.CreateSmallImageList();
			this.lv.ListViewItemSorter = this.sorter;
			this.lv.Dock = DockStyle.Fill;
			this.lv.HideSelection = false;
			this.lv.FullRowSelect = true;
			this.lv.MultiSelect = false;
			this.lv.View = View.Details;
			this.lv.Parent = this.Control;
			this.lv.ColumnClick += new ColumnClickEventHandler (this.OnListViewColumnClick);
			
			this.chTime = new ColumnHeader();
			this.chTime.Text = Internals.Strings [LogViewer.Time];
			this.chTime.ImageIndex = 2;
			
			this.chSlide = new ColumnHeader();
			this.chSlide.Text = Internals.Strings [LogViewer.Slide];
			this.chSlide.TextAlign = HorizontalAlignment.Center;
			this.chSlide.ImageIndex = 0;
			
			this.chSource = new ColumnHeader();
			this.chSource.Text = Internals.Strings [LogViewer.Source];
			this.chSource.TextAlign = HorizontalAlignment.Center;
			this.chSource.ImageIndex = 0;
			
			this.chStatus = new ColumnHeader();
			this.chStatus.Text = Internals.Strings [LogViewer.Status];
			this.chStatus.TextAlign = HorizontalAlignment.Center;
			this.chStatus.ImageIndex = 0;
			
			this.chMessage = new ColumnHeader();
			this.chMessage.Text = Internals.Strings [LogViewer.Message];
			this.chMessage.ImageIndex = 0;
			
			this.lv.Columns.Add (this.chTime);
			this.lv.Columns.Add (this.chSlide);
			this.lv.Columns.Add (this.chSource);
			this.lv.Columns.Add (this.chStatus);
			this.lv.Columns.Add (this.chMessage);
		}
		
		protected override void OnHide (HideEventArgs e)
		{
			base.OnHide (e);
			
			if (this.application != null)
			{
				// Removes the handler OnShow added; otherwise the log would keep calling into a
				// hidden viewer. The new delegate compares equal because it targets the same
				// method and instance.
				this.application.Log.Changed -= new EventHandler (this.OnLogChanged);
			}
			
			this.application = null;
			this.lv.Items.Clear();
		}
		
		protected override void OnShow (ShowEventArgs e)
		{
			base.OnShow (e);
			
			if (e.Argument is Application)
			{
				this.application = (Application) e.Argument;
				this.application.Log.Changed += new EventHandler (this.OnLogChanged);
				this.Text = this.application.Name;
				this.ShowLog (this.application);
			}
			else
			{
				this.Text = Internals.Strings [LogViewer.Name];
			}
		}
		
		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);
			
			try
			{
				// The second argument is the default width given to TryParseInt. If any call
				// throws, the widths after it keep their current values.
				this.chMessage.Width = Configuration.TryParseInt ("MessageColumnWidth", 100);
				this.chSource.Width  = Configuration.TryParseInt ("SourceColumnWidth", 100);
				this.chStatus.Width  = Configuration.TryParseInt ("StatusColumnWidth", 100);
				this.chSlide.Width   = Configuration.TryParseInt ("SlideColumnWidth", 100);
				this.chTime.Width    = Configuration.TryParseInt ("TimeColumnWidth", 100);
			}
			catch (Exception) {}
			
			try
			{
				// Missing or invalid settings throw and are swallowed, leaving Ascending and
				// column 0 from the constructor. If only SortColumn fails, the loaded order is
				// kept with column 0.
				this.sorter.SortOrder = (SortOrder) Enum.Parse (typeof (SortOrder), this.Configuration["SortOrder"]);
				this.sorter.Column    = Int32.Parse (this.Configuration["SortColumn"]);
			}
			catch (Exception) {}
			
			// Run here so the header arrow matches the sort loaded from Configuration.
			this.UpdateColumnIcons();
		}
		
		protected override void OnRelease (EventArgs e)
		{
			this.Configuration.SetValue ("MessageColumnWidth", this.chMessage.Width.ToString());
			this.Configuration.SetValue ("SourceColumnWidth", this.chSource.Width.ToString());
			this.Configuration.SetValue ("StatusColumnWidth", this.chStatus.Width.ToString());
			this.Configuration.SetValue ("SlideColumnWidth", this.chSlide.Width.ToString());
			this.Configuration.SetValue ("TimeColumnWidth", this.chTime.Width.ToString());
			this.Configuration.SetValue ("SortOrder", this.sorter.SortOrder.ToString());
			this.Configuration.SetValue ("SortColumn", this.sorter.Column.ToString());
			base.OnRelease (e);
		}
		
		protected override ToolButton [] GetToolButtons()
		{
			return new ToolButton [] { this.tbOk, this.tbClear };
		}
		
		private void OnListViewColumnClick (object sender, ColumnClickEventArgs e)
		{
			// Clicking the current sort column flips its order, and clicking another column sorts
			// it ascending. For example, with Time ascending, a click on Time gives Time
			// descending, and a later click on Status gives Status ascending.
			if (e.Column == this.sorter.Column)
			{
				if (this.sorter.SortOrder == SortOrder.Ascending)
				{
					this.sorter.SortOrder = SortOrder.Descending;
				}
				else
				{
					this.sorter.SortOrder = SortOrder.Ascending;
				}
			}
			else
			{
				this.sorter.SortOrder = SortOrder.Ascending;
			}
			
			this.sorter.Column = e.Column;
			this.UpdateColumnIcons();
			this.lv.Sort();
		}
		
		private void OnLogChanged (object sender, EventArgs e)
		{
			// Changed arrives on whichever thread wrote to the log. Invoke re-enters this method
			// on the UI thread, where InvokeRequired is false, and blocks the writer until the
			// rows are rebuilt.
			if (this.Control.InvokeRequired)
			{
				this.Control.Invoke (new EventHandler (this.OnLogChanged), new object [] { sender, e });
			}
			else
			{
				this.ShowLog (this.application);
			}
		}
		
		private void ClearLog (Application application)
		{
			if (application == null)
			{
				return;
			}
			
			// Clear raises Changed, which also reaches OnLogChanged while this viewer is
			// subscribed.
			application.Log.Clear();
			this.ShowLog (application);
		}
		
		private ImageList CreateSmallImageList()
		{
			ImageList imageList = new ImageList();
			imageList.ImageSize = VisualComponent.GetImageScalingSize (new Size (20, 20));
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			// Image index 0 is the error icon, 1 the ascending arrow and 2 the descending arrow,
			// as UpdateColumnIcons expects.
			imageList.Images.Add (SharpAccessoryIconSet.LoadIcon (SharpAccessoryIcon.DialogError16));
			imageList.Images.Add (SharpAccessoryIconSet.LoadIcon (SharpAccessoryIcon.ArrowUpDownAscending16));
			imageList.Images.Add (SharpAccessoryIconSet.LoadIcon (SharpAccessoryIcon.ArrowUpDownDescending16));
			return imageList;
		}
		
		private void ShowLog (Application application)
		{
			if (application == null)
			{
				return;
			}
			
			// Works on a snapshot taken under the log's lock, so entries appended during the
			// rebuild appear on the next Changed.
			Log.Entry[] entries = application.Log.ToArray();
			ListViewItem item;
			int selection;
			
			// The selection is remembered by row position, not by entry. With row 2 selected, row
			// 2 is selected again after the rebuild, but once old entries are trimmed that
			// position holds a different entry.
			if (this.lv.SelectedIndices.Count > 0)
			{
				selection = this.lv.SelectedIndices[0];
			}
			else
			{
				selection = -1;
			}
			
			this.lv.Items.Clear();
			
			for (int i = 0; i < entries.Length; i++)
			{
				Log.Entry entry = entries[i];
				item = new ListViewItem (entry.Timestamp.ToString());
				item.SubItems[0].Tag = entry.Timestamp;
				item.SubItems.Add (entry.Wsi);
				item.SubItems.Add (entry.Source);
				item.SubItems.Add (entry.Status);
				item.SubItems.Add (entry.Message);
				this.lv.Items.Add (item);
			}
			
			if (selection != -1 && selection < this.lv.Items.Count)
			{
				this.lv.SelectedIndices.Add (selection);
				this.lv.EnsureVisible (selection);
			}
			else if (this.lv.Items.Count > 0)
			{
				this.lv.EnsureVisible (this.lv.Items.Count - 1);
			}
		}
		
		private void UpdateColumnIcons()
		{
			foreach (ColumnHeader column in this.lv.Columns)
			{
				if (column.Index == this.sorter.Column)
				{
					if (this.sorter.SortOrder == SortOrder.Ascending)
					{
						column.ImageIndex = 1;
					}
					else
					{
						column.ImageIndex = 2;
					}
				}
				else
				{
					column.ImageIndex = 0;
				}
			}
		}
	}
}
