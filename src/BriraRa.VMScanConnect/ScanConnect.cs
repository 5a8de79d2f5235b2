/*
 * Keeps an ordered list of watched-folder applications in an owner-drawn list box inside a plugin
 * host, where the user can add, rename, reorder, delete, configure, start and stop each entry.
 * Entries are read from a config file on load and auto-started once the host reports ready. After
 * each edit, TrySaveApplications writes the whole list back to that file in list order.
 * UpdateButtons keeps the toolbar buttons and context-menu items in step with the selected entry;
 * most editing commands are disabled while the entry's Enabled flag is set. Dialogs are shown as
 * other plugins whose FollowUp callbacks re-show this plugin and then apply the result. Each
 * Application raises QueueChanged, possibly off the UI thread, and TaskResolve, which is answered
 * from the Task plugins collected in OnReady.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;

using System.Text;

using SharpAccessory.Licensing.Client;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.CognitionMaster.Professional.Suite;
using SpecialFolder=System.Environment.SpecialFolder;
using SharpAccessory.GenericBusinessClient.DefaultPlugins;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.VisualComponents;
using SharpAccessory.Collections;
using SharpAccessory.Resources;
using SharpAccessory.Data.Tables;

namespace BriraRa.VMScanConnect
{
	public sealed class ScanConnect:ProfessionalPlugin
	{
		#region Internals
		/// <summary>
		/// Appended to the common application data folder by GetConfigFilename; the leading
		/// backslash is needed because the folder path has no trailing separator.
		/// </summary>
		private const string PRODUCT_PATH="\\BriraRa\\VM Scan Connect";
		/// <summary>
		/// These constants are keys into Internals.Strings, which supplies the displayed texts;
		/// they are not the texts themselves.
		/// </summary>
		private const string EditProcessingChain="ScanConnect.EditProcessingChain";
		private const string ChangeWatchedPath="ScanConnect.ChangeWatchedPath";
		private const string OnePositionDown="ScanConnect.OnePositionDown";
		private const string NoWatchedPath="ScanConnect.NoWatchedPath";
		private const string OnePositionUp="ScanConnect.OnePositionUp";
		private const string ReallyDelete="ScanConnect.ReallyDelete";
		private const string ToolTipText="ScanConnect.ToolTipText";
		private const string ReallyStop="ScanConnect.ReallyStop";
		private const string AutoStart="ScanConnect.AutoStart";
		private const string NameName="ScanConnect.NameName";
		private const string Delete="ScanConnect.Delete";
		private const string ShowLog="ScanConnect.ShowLog";
		private const string Rename="ScanConnect.Rename";
		private const string Start="ScanConnect.Start";
		private const string Name="ScanConnect.Name";
		private const string Stop="ScanConnect.Stop";
		private const string Add="ScanConnect.Add";
		private const string Tip="ScanConnect.Tip";
		private ToolStripMenuItem tsmiEditProcessingChain;
		private ToolStripMenuItem tsmiChangeWatchedPath;
		private ToolStripMenuItem tsmiOnePositionDown;
		private ToolStripMenuItem tsmiOnePositionUp;
		private ToolStripMenuItem tsmiAutoStart;
		private ToolStripMenuItem tsmiDelete;
		private ToolStripMenuItem tsmiRename;
		private ToolStripMenuItem tsmiAdd;
		private ContextMenuStripEx cms;
		private ToolButton tbShowLog;
		private ToolButton tbStart;
		private ToolButton tbStop;
		/// <summary>
		/// lFont draws the small path line of an entry and hFont draws its large name line.
		/// </summary>
		private Font lFont;
		private Font hFont;
		private ListBoxEx lb;
		/// <summary>
		/// Exact ink bounds of "A" in each font; X and Y are subtracted when drawing so that the
		/// visible glyphs, not the text cell, line up with the margins.
		/// </summary>
		private Rectangle lLayout;
		private Rectangle hLayout;
		private int lMargin;
		private int hMargin;
		/// <summary>
		/// Stays null until OnReady, so OnTaskResolve must check for null before searching it.
		/// </summary>
		private Task[] tasks;
		private int iconSize;
		private string tip;
		#endregion
		
		#region Setup / Teardown
		public ScanConnect()
		{
			this.Text=Internals.Strings[Name];
			this.Control.DockPadding.All=(int)(3*OptimalScalingFactor);
			
			this.lFont=new Font("Microsoft Sans Serif",8.25f,FontStyle.Bold);
			this.hFont=new Font("Microsoft Sans Serif",14,FontStyle.Bold);
			this.lLayout=MeasureStringExact("A",this.lFont);
			this.hLayout=MeasureStringExact("A",this.hFont);
			// All spacing derives from the glyph heights. For example, with hLayout.Height 18 and
			// lLayout.Height 9: lMargin is 9, hMargin is 18 and iconSize is 9+18+9=36, making the
			// icon as tall as both text lines plus the gap between them.
			this.lMargin=this.hLayout.Height/2;
			this.hMargin=this.hLayout.Height;
			this.iconSize=this.lLayout.Height+this.hLayout.Height+this.lMargin;
			this.tip=Internals.Strings[Tip];
			

			
			this.tbStart=new ToolButton();
			this.tbStart.Image=TangoIconSet.LoadIcon(TangoIcon.action_Start24x24);
			this.tbStart.Text=Internals.Strings[Start];
			// Starts disabled; UpdateButtons enables it once the selection changes to an entry.
			this.tbStart.Enabled=false;
			this.tbStart.Click+=delegate {this.StartApplication();};

			this.tbStop=new ToolButton();
			this.tbStop.Image=TangoIconSet.LoadIcon(TangoIcon.action_Stop24x24);
			this.tbStop.Text=Internals.Strings[Stop];
			this.tbStop.Enabled=false;
			// Start and Stop share one toolbar slot; UpdateButtons shows only one of them,
			// depending on whether the selected entry is enabled.
			this.tbStop.Visible=false;
			this.tbStop.Click+=delegate {this.StopApplication();};
			
			this.tbShowLog=new ToolButton();
			this.tbShowLog.Image=TangoIconSet.LoadIcon(TangoIcon.mimetypes_text_x_generic24x24);
			this.tbShowLog.Text=Internals.Strings[ShowLog];
			this.tbShowLog.Enabled=false;
			this.tbShowLog.Click+=delegate {this.GoShowLog();};

			this.tsmiAdd=new ToolStripMenuItem();
			this.tsmiAdd.Text=Internals.Strings[Add];
			this.tsmiAdd.Click+=delegate {this.PromptAddApplication();};

			this.tsmiChangeWatchedPath=new ToolStripMenuItem();
			this.tsmiChangeWatchedPath.Text=Internals.Strings[ChangeWatchedPath];
			this.tsmiChangeWatchedPath.Enabled=false;
			this.tsmiChangeWatchedPath.Click+=delegate { this.BrowseChangeWatchedPath(); };

			this.tsmiEditProcessingChain=new ToolStripMenuItem();
			this.tsmiEditProcessingChain.Text=Internals.Strings[EditProcessingChain];
			this.tsmiEditProcessingChain.Enabled=false;
			this.tsmiEditProcessingChain.Click+=delegate { this.GoEditProcessingChain(); };
			
			this.tsmiAutoStart=new ToolStripMenuItem();
			this.tsmiAutoStart.Text=Internals.Strings[AutoStart];
			this.tsmiAutoStart.Enabled=false;
			this.tsmiAutoStart.Click+=delegate {this.ToggleAutoStart();};

			this.tsmiRename=new ToolStripMenuItem();
			this.tsmiRename.Text=Internals.Strings[Rename];
			this.tsmiRename.Enabled=false;
			this.tsmiRename.Click+=delegate { this.PromptRenameApplication(); };
			
			this.tsmiOnePositionUp=new ToolStripMenuItem();
			this.tsmiOnePositionUp.Text=Internals.Strings[OnePositionUp];
			this.tsmiOnePositionUp.Enabled=false;
			this.tsmiOnePositionUp.Click+=delegate { this.MoveOnePositionUp(); };

			this.tsmiOnePositionDown=new ToolStripMenuItem();
			this.tsmiOnePositionDown.Text=Internals.Strings[OnePositionDown];
			this.tsmiOnePositionDown.Enabled=false;
			this.tsmiOnePositionDown.Click+=delegate { this.MoveOnePositionDown(); };
			
			this.tsmiDelete=new ToolStripMenuItem();
			this.tsmiDelete.Text=Internals.Strings[Delete];
			this.tsmiDelete.Enabled=false;
			this.tsmiDelete.Click+=delegate { this.PromptDeleteApplication(); };
			
			this.cms=new ContextMenuStripEx();
			this.cms.Items.Add(this.tsmiAdd);
			this.cms.Items.Add(new ToolStripSeparator());
			this.cms.Items.Add(this.tsmiChangeWatchedPath);
			this.cms.Items.Add(this.tsmiEditProcessingChain);
			this.cms.Items.Add(this.tsmiAutoStart);
			this.cms.Items.Add(this.tsmiRename);
			this.cms.Items.Add(new ToolStripSeparator());
			this.cms.Items.Add(this.tsmiOnePositionUp);
			this.cms.Items.Add(this.tsmiOnePositionDown);
			this.cms.Items.Add(new ToolStripSeparator());
			this.cms.Items.Add(this.tsmiDelete);

			this.lb=new ListBoxEx();
			// Two text lines and their gap, plus hMargin above and below. With the numbers above:
			// 9+18+36+9=72 pixels.
			this.lb.ItemHeight=this.lLayout.Height+this.hLayout.Height+2*this.hMargin+this.lMargin;
			this.lb.SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
			this.lb.SetStyle(ControlStyles.ResizeRedraw,true);
			// UserPaint lets OnInternalPaint draw the hint text while the list is empty. It is
			// switched off once items exist so that the owner-draw DrawItem path takes over, and
			// switched back on when the list empties again.
			this.lb.SetStyle(ControlStyles.UserPaint,true);
			this.lb.BorderStyle=BorderStyle.FixedSingle;
			this.lb.DrawMode=DrawMode.OwnerDrawFixed;
			this.lb.HorizontalScrollbar=true;
			this.lb.IntegralHeight=false;
			this.lb.ContextMenuStrip=this.cms;
			this.lb.Dock=DockStyle.Fill;
			this.lb.Parent=this.Control;
			this.lb.SelectedIndexChanged+=delegate {this.UpdateButtons();};
			this.lb.MouseDoubleClick+=delegate {this.GoShowLog();};
			// Selects the item under the pointer, so a right click makes the context menu act on
			// that item. A click below the items yields -1 and clears the selection.
			this.lb.MouseDown+=OnInternalMouseDown;
			this.lb.DrawItem+=OnInternalDrawItem;
			this.lb.KeyDown+=OnInternalKeyDown;
			this.lb.Paint+=OnInternalPaint;
		}
		#endregion
		
		#region ProfessionalPlugin Members
		protected override int GetProductId()
		{
			return 7384;
		}
		
		protected override string GetProductName()
		{
			return "Scan Connect";
		}

		protected override string GetLicenseFilename()
		{
			return System.Environment.GetFolderPath(SpecialFolder.CommonApplicationData)+@"\AccRegPool\reg7384.chkn";
		}

		/// <summary>
		/// Reports the action to the ProductVerification plugin when that plugin exists, then
		/// spends one unit of licensed volume. It shows the remaining volume when fewer than 20
		/// units are left. It returns false and opens product activation when not licensed, and it
		/// returns false with a message on any other error.
		/// </summary>
		internal bool DecrementVol()
		{
			try
			{
				ProductVerification pv=(ProductVerification)this.FindPlugin("ProductVerification");
				pv.ReportAction(this.GetProductId());
			}
			catch (PluginNotFoundException)
			{
			}
			try
			{
				this.DecrementVolume();
				if (this.GetLicenseVolume()<20)
					this.ShowVolume();
			}
			catch (NotLicensedException)
			{
				this.ShowPlugin("ProductActivation",this.GetProductName());
				return false;
			}
			catch (Exception exc)
			{
				this.ShowMessage(exc.Message);
				return false;
			}
			return true;
		}
		#endregion
		
		#region Plugin Members
		protected override void OnShow(ShowEventArgs e)
		{
			base.OnShow(e);
			// Returning from ChainEditor means the selected entry's chain may have changed, so the
			// list is saved again.
			if (e.PreviousPlugin==typeof(ChainEditor).FullName)
				this.TrySaveApplications();
		}

		protected override void OnProgramClosing(CancelEventArgs e)
		{
			base.OnProgramClosing(e);
			// Vetoes closing at the first enabled entry that still has queued processes, and
			// brings this plugin forward so the user sees why.
			if (!e.Cancel)
			{
				for (int p=0;p<this.lb.Items.Count;p++)
				{
					Application app=(Application)(this.lb.Items[p]);
					if (app.Enabled&&app.NumProcesses>0)
					{
						this.ShowPlugin(this.GetType().FullName);
						e.Cancel=true;
						return;
					}
				}
			}
		}

		protected override void OnReady(EventArgs e)
		{
			base.OnReady(e);
			// Tasks are collected before auto-starting so that TaskResolve requests raised during
			// Start can already be answered.
			this.tasks=this.FindTasks();
			for (int p=0;p<this.lb.Items.Count;p++)
			{
				Application app=(Application)(this.lb.Items[p]);
				if (app.AutoStart)
					this.StartApplication(app);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Application[] applications;
			// A missing or unreadable config file leaves the list empty and shows no message.
			try
			{
				applications=this.LoadApplications();
			}
			catch (Exception)
			{
				return;
			}
			foreach (Application app in applications)
			{
				app.QueueChanged+=new EventHandler(this.OnNumProcessesChanged);
				app.TaskResolve+=new TaskResolveEventHandler(this.OnTaskResolve);
				this.lb.Items.Add(app);
			}
			// Entries exist, so owner drawing replaces the empty-list hint.
			if (this.lb.Items.Count>0)
				this.lb.SetStyle(ControlStyles.UserPaint,false);
		}

		protected override void OnRelease(EventArgs e)
		{
			// Stops every entry without the busy prompt, because no dialog can be answered during
			// release.
			for (int p=0;p<this.lb.Items.Count;p++)
			{
				Application app=(Application)(this.lb.Items[p]);
				this.StopApplication(app,false);
			}
			base.OnRelease(e);
		}

		protected override HomepageInfo GetHomepageInfo()
		{
			HomepageInfo res=HomepageInfo.Empty;
			res.ToolTipText=Internals.Strings[ToolTipText];
			res.Name=Internals.Strings[Name];
			res.Index=20000200;
			return res;
		}
		
		protected override ToolButton[] GetToolButtons()
		{
			return new ToolButton[] {this.tbStart,this.tbStop,this.tbShowLog};
		}
		#endregion
		
		#region ListBox Events
		private void OnInternalDrawItem(object sender,DrawItemEventArgs e)
		{
			// DrawItem can be raised with index -1, for example when the list has focus but no
			// items.
			if (e.Index==-1)
				return;
			Application app=(Application)(this.lb.Items[e.Index]);
			string watchedPath;
			string name=app.Name;
			// A busy entry shows its queue size, so "Scanner" with 3 processes is drawn as
			// "Scanner [3]". UpdateHorizontalExtent builds the same string so that the widths
			// match.
			if (app.NumProcesses>0)
				name+=" ["+app.NumProcesses+"]";
			if (app.WatchedPath=="")
				watchedPath=Internals.Strings[NoWatchedPath];
			else
				watchedPath=app.WatchedPath;
			Rectangle imageLayout;
			Image image;
			if (app.Enabled)
				image=TangoIconSet.LoadIcon(TangoIcon.gtk_no24x24);
			else
				image=TangoIconSet.LoadIcon(TangoIcon.gtk_add24x24);
			e.DrawBackground();
			// Fits the icon into an iconSize square, offset by hMargin from the item's top-left
			// corner.
			imageLayout=GetOptimalImageLayout(image.Size,new Size(iconSize,iconSize));
			int x=e.Bounds.X+this.hMargin+imageLayout.X;
			int y=e.Bounds.Y+this.hMargin+imageLayout.Y;
			e.Graphics.DrawImage(image,x,y,imageLayout.Width,imageLayout.Height);
			// Text starts after the left margin, the icon and a second margin; the glyph offsets
			// are subtracted so the ink starts exactly there.
			x=e.Bounds.X+2*this.hMargin+this.iconSize-this.hLayout.X;
			y=e.Bounds.Y+this.hMargin-this.hLayout.Y;
			// Enabled entries are drawn in lighter colours than disabled ones.
			if (app.Enabled)
				e.Graphics.DrawString(name,this.hFont,Brushes.Gray,x,y);
			else
				e.Graphics.DrawString(name,this.hFont,Brushes.Black,x,y);
			// The path line sits below the name line by the name's height plus lMargin, which
			// matches the layout used for ItemHeight.
			y=e.Bounds.Y+this.hMargin+(this.hLayout.Height+this.lMargin)-this.lLayout.Y;
			x=e.Bounds.X+2*this.hMargin+this.iconSize-this.lLayout.X;
			if (app.Enabled)
				e.Graphics.DrawString(watchedPath,this.lFont,Brushes.LightGray,x,y);
			else
				e.Graphics.DrawString(watchedPath,this.lFont,Brushes.Gray,x,y);
		}
		
		private void OnInternalKeyDown(object sender,KeyEventArgs e)
		{
			if (e.KeyData==Keys.Enter)
			{
				e.SuppressKeyPress=true;
				e.Handled=true;
				this.GoShowLog();
			}
			// Honours tsmiDelete.Enabled, so the Delete key cannot remove an entry that the menu
			// would refuse to remove.
			if (e.KeyData==Keys.Delete&&this.tsmiDelete.Enabled)
			{
				e.SuppressKeyPress=true;
				e.Handled=true;
				this.PromptDeleteApplication();
			}
		}
		
		private void OnInternalMouseDown(object sender,MouseEventArgs e)
		{
			this.lb.SelectedIndex=this.lb.IndexFromPoint(e.Location);
		}
		
		private void OnInternalPaint(object sender,PaintEventArgs e)
		{
			if (this.lb.Items.Count>0)
				return;
			Rectangle boundingBox;
			// Wraps the hint to the client width minus lMargin on each side and centres it in both
			// directions; the layout height of 32767 leaves the height effectively unbounded.
			int width=this.lb.ClientSize.Width-2*this.lMargin;
			boundingBox=MeasureStringExact(this.tip,this.lFont,width);
			int y=(this.lb.ClientSize.Height-boundingBox.Height)/2;
			int x=(width-boundingBox.Width)/2+this.lMargin;
			RectangleF layout=new RectangleF(x-boundingBox.X,y-boundingBox.Y,width,32767);
			e.Graphics.DrawString(this.tip,this.lFont,Brushes.LightGray,layout);
		}
		
		private void OnNumProcessesChanged(object sender,EventArgs e)
		{
			// QueueChanged may fire on a worker thread, so the handler re-invokes itself
			// synchronously on the UI thread before touching the list box.
			if (this.Control.InvokeRequired)
			{
				this.Control.Invoke(new EventHandler(this.OnNumProcessesChanged),new object[] {sender,e});
				return;
			}
			this.Refresh();
		}
		#endregion

		#region TaskResolve
		/// <summary>
		/// Matches the requested name against each task's full type name; if nothing matches or
		/// tasks is still null, e.Task is left unchanged.
		/// </summary>
		private void OnTaskResolve(object sender,TaskResolveEventArgs e)
		{
			if (this.tasks!=null)
			{
				for (int p=0;p<this.tasks.Length;p++)
				{
					Task t=this.tasks[p];
					if (t.GetType().FullName==e.Name)
					{
						e.Task=t;
						return;
					}
				}
			}
		}
		#endregion
		
		#region Started / Stopped processing
		private void StartApplication()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			this.StartApplication(application);
		}

		/// <summary>
		/// If Start throws, the message is shown and the buttons keep their previous state.
		/// </summary>
		private void StartApplication(Application application)
		{
			try
			{
				application.Start(this);
			}
			catch (Exception e)
			{
				this.ShowMessage(e.Message);
				return;
			}
			this.UpdateButtons();
			this.lb.Refresh();
		}

		private void StopApplication()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			this.StopApplication(application,true);
		}

		private void StopApplication(Application application,bool promptOnBusy)
		{
			// The prompt appears only for a busy entry when promptOnBusy is true. In that case the
			// stop happens inside FollowUp after a Yes, and only then are the buttons refreshed.
			if (application.NumProcesses>0&&promptOnBusy)
			{
				MessageDialogParameters dp=MessageDialogParameters.Default;
				dp.Message=Internals.Strings[ReallyStop,application.NumProcesses];
				dp.Buttons=DialogButtons.YesNo;
				dp.Text=this.Text;
				dp.FollowUp=delegate(DialogResult result,object data,object userState)
				            {
				            	this.ShowPlugin(this.GetType().FullName);
				            	if (result==DialogResult.Yes)
					            	application.Stop();
				            	this.UpdateButtons();
				            	this.lb.Refresh();
				            };
				this.ShowPlugin("MessageDialog",dp);
			}
			else
			{
				application.Stop();
				this.UpdateButtons();
				this.lb.Refresh();
			}
		}
		#endregion

		private void GoShowLog()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			this.ShowPlugin(typeof(LogViewer).FullName,application);
		}

		#region Add Application
		private void PromptAddApplication()
		{
			StringInputDialogParameters dlgParams=StringInputDialogParameters.Default;
			dlgParams.Label=Internals.Strings[NameName];
			dlgParams.Text=Internals.Strings[Add];
			dlgParams.FollowUp=delegate(DialogResult result,object data,object userState)
			                   {
			                   	this.ShowPlugin(this.GetType().FullName);
			                   	if (result==DialogResult.OK)
			                   	{
			                   		// A new GUID is the entry's persisted Id. The watched path
			                   		// defaults to the user's Personal folder, and the entry is
			                   		// inserted just after the selection or appended when nothing
			                   		// is selected.
			                   		string id=Guid.NewGuid().ToString();
			                   		Application application=new Application(ProcessingChain.Empty,id);
			                   		application.WatchedPath=System.Environment.GetFolderPath(SpecialFolder.Personal);
			                   		application.Name=data.ToString();
			                   		application.QueueChanged+=new EventHandler(this.OnNumProcessesChanged);
			                   		application.TaskResolve+=new TaskResolveEventHandler(this.OnTaskResolve);
			                   		int index;
			                   		if (this.lb.SelectedIndex!=-1)
			                   			index=this.lb.SelectedIndex+1;
			                   		else
			                   			index=this.lb.Items.Count;
			                   		// Must precede the insert, so that the first entry is
			                   		// owner-drawn instead of the empty-list hint.
			                   		this.lb.SetStyle(ControlStyles.UserPaint,false);
			                   		this.lb.Items.Insert(index,application);
			                   		this.UpdateHorizontalExtent();
			                   		this.lb.SelectedIndex=index;
			                   		this.TrySaveApplications();
			                   	}
			                   };
			this.ShowPlugin("StringInputDialog",dlgParams);
		}
		#endregion
		
		#region ChangeWatchedPath
		private void BrowseChangeWatchedPath()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			FolderBrowserDialogParameters dlgParams=FolderBrowserDialogParameters.Default;
			dlgParams.Text=this.Text;
			// With an empty watched path, the dialog keeps its own default start folder.
			if (application.WatchedPath!="")
				dlgParams.SelectedPath=new DirectoryInfo(application.WatchedPath);
			dlgParams.FollowUp=delegate(DialogResult result,object data,object userState)
			                   {
			                   	this.ShowPlugin(this.GetType().FullName);
			                   	if (result==DialogResult.OK)
			                   	{
			                   		try
			                   		{
			                   			// The WatchedPath setter may reject the folder; the
			                   			// message is then shown and nothing is saved or redrawn.
			                   			application.WatchedPath=(data as DirectoryInfo).FullName;
			                   		}
			                   		catch (Exception e)
			                   		{
			                   			this.ShowMessage(e.Message);
			                   			return;
			                   		}
			                   		this.UpdateHorizontalExtent();
			                   		this.TrySaveApplications();
			                   		this.lb.Refresh();
			                   	}
			                   };
			this.ShowPlugin("FolderBrowserDialog",dlgParams);
		}
		#endregion
		
		#region GoEditProcessingChain
		private void GoEditProcessingChain()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			this.ShowPlugin(typeof(ChainEditor).FullName,application);
		}
		#endregion

		private void ToggleAutoStart()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			// The new flag is saved immediately and applies from the next OnReady.
			application.AutoStart=!application.AutoStart;
			this.TrySaveApplications();
			this.UpdateButtons();
		}

		#region Rename Application
		private void PromptRenameApplication()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			StringInputDialogParameters dlgParams=StringInputDialogParameters.Default;
			dlgParams.Label=Internals.Strings[NameName];
			dlgParams.Input=application.Name;
			dlgParams.Text=this.Text;
			dlgParams.FollowUp=delegate(DialogResult result,object data,object userState)
			                   {
			                   	this.ShowPlugin(this.GetType().FullName);
			                   	if (result==DialogResult.OK)
			                   	{
			                   		application.Name=data.ToString();
			                   		this.UpdateHorizontalExtent();
			                   		this.TrySaveApplications();
			                   		this.lb.Refresh();
			                   	}
			                   };
			this.ShowPlugin("StringInputDialog",dlgParams);
		}
		#endregion
		
		#region Move One Position Down <->
		private void MoveOnePositionDown()
		{
			// The item is captured before RemoveAt because removing it changes the list box's
			// selection.
			int index=this.lb.SelectedIndex;
			object item=this.lb.SelectedItem;
			if (index==-1) return;
			if (index==this.lb.Items.Count-1)
				return;
			this.lb.Items.RemoveAt(index);
			this.lb.Items.Insert(index+1,item);
			this.lb.SelectedIndex=index+1;
			this.TrySaveApplications();
		}
		#endregion
		
		#region Move One Position Up <->
		private void MoveOnePositionUp()
		{
			int index=this.lb.SelectedIndex;
			object item=this.lb.SelectedItem;
			if (index==-1) return;
			if (index==0)
				return;
			this.lb.Items.RemoveAt(index);
			this.lb.Items.Insert(index-1,item);
			this.lb.SelectedIndex=index-1;
			this.TrySaveApplications();
		}
		#endregion
		
		#region Delete Application
		private void PromptDeleteApplication()
		{
			if (this.lb.SelectedIndex==-1) return;
			Application application=(Application)(this.lb.SelectedItem);
			MessageDialogParameters dlgParams=MessageDialogParameters.Default;
			dlgParams.Message=Internals.Strings[ReallyDelete];
			dlgParams.Buttons=DialogButtons.YesNo;
			dlgParams.Text=this.Text;
			dlgParams.FollowUp=delegate(DialogResult result,object data,object userState)
			                   {
			                   	this.ShowPlugin(this.GetType().FullName);
			                   	// Extent and save run after either answer. UserPaint is switched
			                   	// back on when the last entry is gone, so the hint shows again.
			                   	if (result==DialogResult.Yes)
			                   		this.lb.Items.Remove(application);
			                   	if (this.lb.Items.Count==0)
			                   		this.lb.SetStyle(ControlStyles.UserPaint,true);
			                   	this.UpdateHorizontalExtent();
			                   	this.TrySaveApplications();
			                   };
			this.ShowPlugin("MessageDialog",dlgParams);
		}
		#endregion
		
		#region Error Messages
		private void ShowMessage(string text)
		{
			MessageDialogParameters dlgParams=MessageDialogParameters.Default;
			dlgParams.Buttons=DialogButtons.OK;
			dlgParams.Text=this.Text;
			dlgParams.Message=text;
			// Only re-shows this plugin after the message is dismissed.
			dlgParams.FollowUp=delegate {this.ShowPlugin(this.GetType().FullName);};
			this.ShowPlugin("MessageDialog",dlgParams);
		}
		#endregion

		#region Update functions
		private void UpdateButtons()
		{
			int index=this.lb.SelectedIndex;
			Application application;
			if (index!=-1)
				application=(Application)(this.lb.SelectedItem);
			else
				application=null;
			// Start is shown when nothing is selected or the selected entry is not enabled;
			// otherwise Stop is shown.
			this.tbStart.Visible=(application==null||(application!=null&&!application.Enabled));
			this.tbStop.Visible=(application!=null&&application.Enabled);
			this.tbShowLog.Enabled=(index!=-1);
			this.tbStart.Enabled=(index!=-1);
			this.tbStop.Enabled=(index!=-1);
			// The index check short-circuits before application is read, since application is null
			// when nothing is selected.
			this.tsmiAutoStart.Checked=index!=-1&&application.AutoStart;
			this.tsmiOnePositionDown.Enabled=index!=-1&&index<this.lb.Items.Count-1;
			this.tsmiOnePositionUp.Enabled=index>0;
			this.tsmiEditProcessingChain.Enabled=(index!=-1)&&!application.Enabled;
			this.tsmiChangeWatchedPath.Enabled=(index!=-1)&&!application.Enabled;
			this.tsmiAutoStart.Enabled=(index!=-1)&&!application.Enabled;
			this.tsmiRename.Enabled=(index!=-1)&&!application.Enabled;
			this.tsmiDelete.Enabled=(index!=-1)&&!application.Enabled;
		}
		
		private void Refresh()
		{
			this.UpdateHorizontalExtent();
			this.lb.Refresh();
		}

		/// <summary>
		/// The extent is the widest name or path text plus the icon and three hMargins: left edge,
		/// gap after the icon, right edge. For example, 200+36+3*18=290.
		/// </summary>
		private void UpdateHorizontalExtent()
		{
			Rectangle watchedPathBoundingBox,nameBoundingBox;
			Application application;
			string watchedPath;
			string name;
			int horizontalExtent=0;
			for (int p=0;p<this.lb.Items.Count;p++)
			{
				application=(Application)(this.lb.Items[p]);
				name=application.Name;
				if (application.NumProcesses>0)
					name+=" ["+application.NumProcesses+"]";
				if (application.WatchedPath=="")
					watchedPath=Internals.Strings[NoWatchedPath];
				else
					watchedPath=application.WatchedPath;
				watchedPathBoundingBox=MeasureStringExact(watchedPath,this.lFont);
				nameBoundingBox=MeasureStringExact(name,this.hFont);
				if (watchedPathBoundingBox.Width>horizontalExtent)
					horizontalExtent=watchedPathBoundingBox.Width;
				if (nameBoundingBox.Width>horizontalExtent)
					horizontalExtent=nameBoundingBox.Width;
			}
			horizontalExtent+=this.iconSize;
			horizontalExtent+=3*this.hMargin;
			this.lb.HorizontalExtent=horizontalExtent;
		}

		#endregion

		#region Load / Save Settings
		#region FindTasks
		/// <summary>
		/// Casts each plugin of type Task that the host finds into a typed array for OnTaskResolve.
		/// </summary>
		private Task[] FindTasks()
		{
			Plugin[] tasks=this.FindPlugins(typeof(Task));
			Task[] res=new Task[tasks.Length];
			for (int p=0;p<tasks.Length;p++)
			{
				res[p]=(Task)(tasks[p]);
			}
			return res;
		}
		#endregion

		#region LoadApplications
		private Application[] LoadApplications()
		{
			// The decimal separator and encoding are fixed to match TrySaveApplications, so the
			// file reads back the same under any culture.
			DataTableFormatInfo dtfi=DataTableFormatInfo.Default;
			dtfi.NumberFormatInfo.NumberDecimalSeparator=".";
			dtfi.Encoding=Encoding.Unicode;
			List<Application> res=new List<Application>();
			DataTable table=DataTable.FromFile(this.GetConfigFilename(),dtfi);
			foreach (DataSet ds in table.DataSets)
			{
				// Data sets without an Id field are skipped.
				if (ds.DataFields.Contains("Id"))
				{
					ProcessingChain chain=this.StringToChain(ds.DataFields["Chain"].Text);
					string id=ds.DataFields["Id"].ToString();
					Application app=new Application(chain,id);
					app.AutoStart=ds.DataFields["AutoStart"].Boolean;
					app.Name=ds.DataFields["Name"].ToString();
					// A watched path the setter rejects leaves the entry's default path in place
					// and does not stop loading.
					try
					{
						app.WatchedPath=ds.DataFields["WatchedPath"].Text;
					}
					catch (Exception)
					{
					}
					res.Add(app);
				}
			}
			return res.ToArray();
		}
		#endregion

		#region TrySaveApplications
		/// <summary>
		/// Rebuilds the whole table from the list box, so the list order becomes the stored order.
		/// Save errors are shown, not thrown.
		/// </summary>
		private void TrySaveApplications()
		{
			DataTableFormatInfo dtfi=DataTableFormatInfo.Default;
			dtfi.NumberFormatInfo.NumberDecimalSeparator=".";
			dtfi.Encoding=Encoding.Unicode;
			string file=this.GetConfigFilename();
			DataTable table=DataTable.Empty;
			foreach (Application app in this.lb.Items)
			{
				DataSet ds=new DataSet(table);
				ds.DataFields.Add(new DataField(ds,"Chain",this.ChainToString(app.Chain)));
				ds.DataFields.Add(new DataField(ds,"WatchedPath",app.WatchedPath));
				ds.DataFields.Add(new DataField(ds,"AutoStart",app.AutoStart));
				ds.DataFields.Add(new DataField(ds,"Name",app.Name));
				ds.DataFields.Add(new DataField(ds,"Id",app.Id));
				table.DataSets.Add(ds);
			}
			try
			{
				table.SaveToFile(file,dtfi);
			}
			catch (Exception e)
			{
				this.ShowMessage(e.Message);
			}
		}
		#endregion
		
		/// <summary>
		/// Stores the chain's binary form as Base64 so it fits in a text field; StringToChain
		/// reverses this when loading.
		/// </summary>
		private string ChainToString(ProcessingChain chain)
		{
			return Convert.ToBase64String(chain.SaveToBuffer());
		}
		
		private ProcessingChain StringToChain(string s)
		{
			return ProcessingChain.FromBuffer(Convert.FromBase64String(s));
		}
		
		private string GetConfigFilename()
		{
			return System.Environment.GetFolderPath(SpecialFolder.CommonApplicationData)+PRODUCT_PATH+"\\config.dat";
		}
		#endregion
	}
}
