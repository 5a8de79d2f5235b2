using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SharpAccessory.Collections;
using SharpAccessory.GenericBusinessClient.DefaultPlugins;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.Resources;
using SharpAccessory.VisualComponents;

namespace BriraRa.VMScanConnect
{
	/// <summary>
	///     Represents a processing chain editor.
	/// </summary>
	public sealed class ChainEditor : Plugin
	{
		private const string ErrorTreatmentName = "ChainEditor.ErrorTreatmentName";

		private const string OnePositionDown = "ChainEditor.OnePositionDown";

		private const string EditArguments = "ChainEditor.EditArguments";

		private const string OnePositionUp = "ChainEditor.OnePositionUp";

		private const string ReallyDelete = "ChainEditor.ReallyDelete";

		private const string NoArguments = "ChainEditor.NoArguments";

		private const string NameName = "ChainEditor.NameName";

		private const string Accept = "ChainEditor.Accept";

		private const string Cancel = "ChainEditor.Cancel";

		private const string Delete = "ChainEditor.Delete";

		private const string Ignore = "ChainEditor.Ignore";

		private const string Rename = "ChainEditor.Rename";

		private const string Name = "ChainEditor.Name";

		private const string Add = "ChainEditor.Add";

		private const string Tip = "ChainEditor.Tip";

		private readonly ToolStripMenuItem tsmiOnePositionDown;

		private readonly ToolStripMenuItem tsmiErrorTreatment;

		private readonly ToolStripMenuItem tsmiEditArguments;

		private readonly ToolStripMenuItem tsmiOnePositionUp;

		private readonly ToolStripMenuItem tsmiCancel;

		private readonly ToolStripMenuItem tsmiDelete;

		private readonly ToolStripMenuItem tsmiIgnore;

		private readonly ToolStripMenuItem tsmiRename;

		private readonly ToolStripMenuItem tsmiAdd;

		private readonly ContextMenuStripEx cms;

		private readonly ToolButton tbAccept;

		private readonly ToolButton tbCancel;

		private readonly SharpAccessory.VisualComponents.ListBoxEx lb;

		private System.Drawing.Rectangle lLayout;

		private System.Drawing.Rectangle hLayout;

		private readonly System.Drawing.Font lFont;

		private readonly System.Drawing.Font hFont;

		private Application application;

		private int lMargin;

		private int hMargin;

		private int iconSize;

		private Task[] tasks;

		private readonly string tip;

        public ChainEditor() {
            Text = Internals.Strings["ChainEditor.Name"];
            ((System.Windows.Forms.ScrollableControl)Control).DockPadding.All = (int)(3f * VisualComponent.OptimalScalingFactor);
            tbCancel = new ToolButton();
            tbCancel.Image = (System.Drawing.Image)(object)SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Cancel);
            tbCancel.Text = Internals.Strings["ChainEditor.Cancel"];
            tbCancel.Click += ((object sender, EventArgs args) => {
                ShowPlugin("ScanConnect");
            });
            tbAccept = new ToolButton();
            tbAccept.Image = (System.Drawing.Image)(object)SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Accept);
            tbAccept.Text = Internals.Strings["ChainEditor.Accept"];
            tbAccept.Click += ((object sender, EventArgs args) => {
                AcceptGoBack();
            });
            lFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold);
            hFont = new System.Drawing.Font("Microsoft Sans Serif", 14f, System.Drawing.FontStyle.Bold);
            lLayout = VisualComponent.MeasureStringExact("A", lFont);
            hLayout = VisualComponent.MeasureStringExact("A", hFont);
            lMargin = hLayout.Height / 2;
            hMargin = hLayout.Height;
            iconSize = lLayout.Height + hLayout.Height + lMargin;
            tip = Internals.Strings["ChainEditor.Tip"];
            tsmiAdd = new ToolStripMenuItem();
            tsmiAdd.Text = Internals.Strings["ChainEditor.Add"];
            tsmiEditArguments = new ToolStripMenuItem();
            tsmiEditArguments.Text = Internals.Strings["ChainEditor.EditArguments"];
            tsmiEditArguments.Enabled = false;
            tsmiEditArguments.Click += ((object sender, EventArgs args) => {
                OnClickEditArgumentsItem();
            });
            tsmiRename = new ToolStripMenuItem();
            tsmiRename.Text = Internals.Strings["ChainEditor.Rename"];
            tsmiRename.Enabled = false;
            tsmiRename.Click += ((object sender, EventArgs args) => {
                OnClickRenameItem();
            });
            tsmiIgnore = new ToolStripMenuItem();
            tsmiIgnore.Text = Internals.Strings["ChainEditor.Ignore"];
            tsmiIgnore.Enabled = false;
            tsmiIgnore.Click += ((object sender, EventArgs args) => {
                SetErrorTreatment(ErrorTreatment.Ignore);
            });
            tsmiCancel = new ToolStripMenuItem();
            tsmiCancel.Text = Internals.Strings["ChainEditor.Cancel"];
            tsmiCancel.Enabled = false;
            tsmiCancel.Click += ((object sender, EventArgs args) => {
                SetErrorTreatment(ErrorTreatment.Cancel);
            });
            tsmiErrorTreatment = new ToolStripMenuItem();
            tsmiErrorTreatment.Text = Internals.Strings["ChainEditor.ErrorTreatmentName"];
            tsmiErrorTreatment.DropDownItems.Add((ToolStripItem)(object)tsmiIgnore);
            tsmiErrorTreatment.DropDownItems.Add((ToolStripItem)(object)tsmiCancel);
            tsmiOnePositionUp = new ToolStripMenuItem();
            tsmiOnePositionUp.Text = Internals.Strings["ChainEditor.OnePositionUp"];
            tsmiOnePositionUp.Enabled = false;
            tsmiOnePositionUp.Click += ((object sender, EventArgs args) => {
                MoveOnePositionUp();
            });
            tsmiOnePositionDown = new ToolStripMenuItem();
            tsmiOnePositionDown.Text = Internals.Strings["ChainEditor.OnePositionDown"];
            tsmiOnePositionDown.Enabled = false;
            tsmiOnePositionDown.Click += ((object sender, EventArgs args) => {
                MoveOnePositionDown();
            });
            tsmiDelete = new ToolStripMenuItem();
            tsmiDelete.Text = Internals.Strings["ChainEditor.Delete"];
            tsmiDelete.Enabled = false;
            tsmiDelete.Click += ((object sender, EventArgs args) => {
                PromptDeleteStep();
            });
            ContextMenuStripEx contextMenuStripEx = new ContextMenuStripEx();
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiAdd);
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)new ToolStripSeparator());
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiEditArguments);
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiRename);
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)new ToolStripSeparator());
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiErrorTreatment);
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)new ToolStripSeparator());
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiOnePositionUp);
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiOnePositionDown);
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)new ToolStripSeparator());
            ((System.Windows.Forms.ToolStrip)(ContextMenuStrip)(object)contextMenuStripEx).Items.Add((ToolStripItem)(object)tsmiDelete);
            cms = contextMenuStripEx;
            SharpAccessory.VisualComponents.ListBoxEx listBoxEx = new SharpAccessory.VisualComponents.ListBoxEx();
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).ItemHeight = lLayout.Height + hLayout.Height + 2 * hMargin + lMargin;
            listBoxEx.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            listBoxEx.SetStyle(ControlStyles.ResizeRedraw, true);
            listBoxEx.SetStyle(ControlStyles.UserPaint, true);
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).BorderStyle = BorderStyle.FixedSingle;
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).DrawMode = DrawMode.OwnerDrawFixed;
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).HorizontalScrollbar = true;
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).IntegralHeight = false;
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).ContextMenuStrip = (ContextMenuStrip)(object)cms;
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).Dock = DockStyle.Fill;
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).Parent = (System.Windows.Forms.Control)Control;
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).SelectedIndexChanged += ((object sender, EventArgs args) => {
                UpdateContextMenu();
            });
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).MouseDoubleClick += ((object sender, MouseEventArgs args) => {
                OnClickEditArgumentsItem();
            });
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).MouseDown += OnMouseDown;
            ((System.Windows.Forms.ListBox)(ListBox)listBoxEx).DrawItem += OnDrawItem;
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).KeyDown += OnKeyDown;
            ((System.Windows.Forms.Control)(ListBox)listBoxEx).Paint += OnPaint;
            lb = listBoxEx;
        }

        protected override void OnReady(EventArgs e) {
            base.OnReady(e);
            tasks = FindAddTasks();
        }

        protected override void OnShow(ShowEventArgs e) {
            base.OnShow(e);
            if (e.Argument is Application application) {
                this.application = application;
                Text = this.application.Name;
                SetProcessingSteps(ProcessingChain.FromBuffer(this.application.Chain.SaveToBuffer()).ProcessingSteps.ToArray());
            }
        }

        protected override ToolButton[] GetToolButtons() {
            return new ToolButton[2] {
                tbCancel,
                tbAccept
            };
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e) {
            if (e.Index == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).Items[e.Index];
            Task task = null;
            try {
                task = Resolve(processingStep.Task);
            } catch (Exception) {
            }
            string argumentString = GetArgumentString(processingStep);
            e.DrawBackground();
            if (task != null && task.Icon != null) {
                System.Drawing.Rectangle optimalImageLayout = VisualComponent.GetOptimalImageLayout(task.Icon.Size, new System.Drawing.Size(iconSize, iconSize));
                int x = e.Bounds.X + hMargin + optimalImageLayout.X;
                int y = e.Bounds.Y + hMargin + optimalImageLayout.Y;
                e.Graphics.DrawImage(task.Icon, x, y, optimalImageLayout.Width, optimalImageLayout.Height);
            }
            int x2 = e.Bounds.X + 2 * hMargin + iconSize - hLayout.X;
            int y2 = e.Bounds.Y + hMargin - hLayout.Y;
            e.Graphics.DrawString(processingStep.Name, hFont, System.Drawing.Brushes.Black, x2, y2);
            y2 = e.Bounds.Y + hMargin + hLayout.Height + lMargin - lLayout.Y;
            x2 = e.Bounds.X + 2 * hMargin + iconSize - lLayout.X;
            e.Graphics.DrawString(argumentString, lFont, System.Drawing.Brushes.Gray, x2, y2);
        }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyData == Keys.Return) {
                e.SuppressKeyPress = true;
                e.Handled = true;
                OnClickEditArgumentsItem();
            }
            if (e.KeyData == Keys.Delete) {
                e.SuppressKeyPress = true;
                e.Handled = true;
                PromptDeleteStep();
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e) {
            ((System.Windows.Forms.ListControl)lb).SelectedIndex = ((System.Windows.Forms.ListBox)lb).IndexFromPoint(e.Location);
        }

        private void OnPaint(object sender, PaintEventArgs e) {
            if (((System.Windows.Forms.ListBox)lb).Items.Count > 0) {
                return;
            }
            int num = ((System.Windows.Forms.Control)lb).ClientSize.Width - 2 * lMargin;
            System.Drawing.Rectangle rectangle = VisualComponent.MeasureStringExact(tip, lFont, num);
            int y = (((System.Windows.Forms.Control)lb).ClientSize.Height - rectangle.Height) / 2 - rectangle.Y;
            int x;
            x = (num - rectangle.Width) / 2 - rectangle.X + lMargin;
            System.Drawing.Rectangle rectangle2 = new System.Drawing.Rectangle(x, y, num, 32767);
            e.Graphics.DrawString(tip, lFont, System.Drawing.Brushes.LightGray, (System.Drawing.RectangleF)rectangle2);
        }

        private void AcceptGoBack() {
            if (application != null) {
                application.Chain.ProcessingSteps.Clear();
                application.Chain.ProcessingSteps.AddRange(GetProcessingSteps());
            }
            ShowPlugin("ScanConnect");
        }

        private void AddStep(object sender, EventArgs e) {
            Task task = (Task)((ToolStripMenuItem)sender).Tag;
            ProcessingStep item = new ProcessingStep(task.Name, ((object)task).GetType().FullName);
            int num;
            if (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1) {
                num = ((System.Windows.Forms.ListControl)lb).SelectedIndex + 1;
            } else {
                num = ((System.Windows.Forms.ListBox)lb).Items.Count;
            }
            ((System.Windows.Forms.ListBox)lb).Items.Insert(num, item);
            lb.SetStyle(ControlStyles.UserPaint, false);
            UpdateHorizontalExtent();
            ((System.Windows.Forms.ListControl)lb).SelectedIndex = num;
        }

        private void OnClickEditArgumentsItem() {
            if (((System.Windows.Forms.ListControl)lb).SelectedIndex == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).SelectedItem;
            Task task;
            try {
                task = Resolve(processingStep.Task);
            } catch (Exception e) {
                ShowMessage(e.Message);
                return;
            }
            task.EditArguments(processingStep);
        }

        private void OnClickRenameItem() {
            if (((System.Windows.Forms.ListControl)lb).SelectedIndex == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).SelectedItem;
            StringInputDialogParameters stringInputDialogParameters = StringInputDialogParameters.Default;
            stringInputDialogParameters.Label = Internals.Strings["ChainEditor.NameName"];
            stringInputDialogParameters.Input = processingStep.Name;
            ((DialogParameters)stringInputDialogParameters).Text = Text;
            ((DialogParameters)stringInputDialogParameters).FollowUp = delegate(DialogResult result, object data, object userState) {
                ShowPlugin(((object)this).GetType().FullName);
                if (result == DialogResult.OK) {
                    processingStep.Name = data.ToString();
                    UpdateHorizontalExtent();
                    ((System.Windows.Forms.Control)(ListBox)lb).Refresh();
                }
            };
            ShowPlugin("StringInputDialog", stringInputDialogParameters);
        }

        private void SetErrorTreatment(ErrorTreatment errorTreatment) {
            if (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1) {
                ((ProcessingStep)((System.Windows.Forms.ListBox)lb).SelectedItem).ErrorTreatment = errorTreatment;
                UpdateContextMenu();
            }
        }

        private void MoveOnePositionDown() {
            int selectedIndex = ((System.Windows.Forms.ListControl)lb).SelectedIndex;
            object selectedItem = ((System.Windows.Forms.ListBox)lb).SelectedItem;
            if (selectedIndex != -1 && selectedIndex != ((System.Windows.Forms.ListBox)lb).Items.Count - 1) {
                ((System.Windows.Forms.ListBox)lb).Items.RemoveAt(selectedIndex);
                ((System.Windows.Forms.ListBox)lb).Items.Insert(selectedIndex + 1, selectedItem);
                ((System.Windows.Forms.ListControl)lb).SelectedIndex = selectedIndex + 1;
            }
        }

        private void MoveOnePositionUp() {
            int selectedIndex = ((System.Windows.Forms.ListControl)lb).SelectedIndex;
            object selectedItem = ((System.Windows.Forms.ListBox)lb).SelectedItem;
            if (selectedIndex != -1 && selectedIndex != 0) {
                ((System.Windows.Forms.ListBox)lb).Items.RemoveAt(selectedIndex);
                ((System.Windows.Forms.ListBox)lb).Items.Insert(selectedIndex - 1, selectedItem);
                ((System.Windows.Forms.ListControl)lb).SelectedIndex = selectedIndex - 1;
            }
        }

        private void PromptDeleteStep() {
            if (((System.Windows.Forms.ListControl)lb).SelectedIndex == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).SelectedItem;
            MessageDialogParameters messageDialogParameters = MessageDialogParameters.Default;
            messageDialogParameters.Message = Internals.Strings["ChainEditor.ReallyDelete"];
            ((DialogParameters)messageDialogParameters).Buttons = DialogButtons.Yes | DialogButtons.No;
            ((DialogParameters)messageDialogParameters).Text = Text;
            ((DialogParameters)messageDialogParameters).FollowUp = delegate(DialogResult result, object data, object userState) {
                ShowPlugin(((object)this).GetType().FullName);
                if (result == DialogResult.Yes) {
                    ((System.Windows.Forms.ListBox)lb).Items.Remove(processingStep);
                }
                if (((System.Windows.Forms.ListBox)lb).Items.Count == 0) {
                    lb.SetStyle(ControlStyles.UserPaint, true);
                }
                UpdateHorizontalExtent();
            };
            ShowPlugin("MessageDialog", messageDialogParameters);
        }

        private Task[] FindAddTasks() {
            Plugin[] plugins = FindPlugins(typeof(Task));
            Task[] foundTasks = new Task[plugins.Length];
            for (int i = 0; i < plugins.Length; i++) {
                Task task = (Task)(object)plugins[i];
                ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
                toolStripMenuItem.Text = task.Name;
                toolStripMenuItem.Tag = task;
                toolStripMenuItem.Click += AddStep;
                int index = FindOptimalIndex(task.Name);
                tsmiAdd.DropDownItems.Insert(index, (ToolStripItem)(object)toolStripMenuItem);
                foundTasks[i] = task;
            }
            return foundTasks;
        }

        private int FindOptimalIndex(string name) {
            for (int i = 0; i < tsmiAdd.DropDown.Items.Count; i++) {
                if (tsmiAdd.DropDown.Items[i].Text.CompareTo(name) >= 0) {
                    return i;
                }
            }
            return tsmiAdd.DropDown.Items.Count;
        }

        private string GetArgumentString(ProcessingStep processingStep) {
            if (((SharpAccessory.Collections.Collection<KeyValuePair>)(object)processingStep.Arguments).Count == 0) {
                return Internals.Strings["ChainEditor.NoArguments"];
            }
            string text = "";
            for (int i = 0; i < ((SharpAccessory.Collections.Collection<KeyValuePair>)(object)processingStep.Arguments).Count; i++) {
                KeyValuePair keyValuePair = ((SharpAccessory.Collections.Collection<KeyValuePair>)(object)processingStep.Arguments)[i];
                if (i > 0) {
                    text += "; ";
                }
                string value;
                if (keyValuePair.Key.ToLower() != "password") {
                    value = keyValuePair.Value;
                } else {
                    value = "****";
                }
                text = text + keyValuePair.Key + "=" + value;
            }
            return text;
        }

        private Task Resolve(string name) {
            if (tasks != null) {
                foreach (Task task in tasks) {
                    if (((object)task).GetType().FullName == name) {
                        return task;
                    }
                }
            }
            throw new TaskNotFoundException(name);
        }

        private void ShowMessage(string text) {
            MessageDialogParameters messageDialogParameters = MessageDialogParameters.Default;
            ((DialogParameters)messageDialogParameters).Buttons = DialogButtons.OK;
            ((DialogParameters)messageDialogParameters).Text = Text;
            messageDialogParameters.Message = text;
            ((DialogParameters)messageDialogParameters).FollowUp = delegate(DialogResult result, object data, object userState) {
                ShowPlugin(((object)this).GetType().FullName);
            };
            ShowPlugin("MessageDialog", messageDialogParameters);
        }

        private void UpdateContextMenu() {
            ProcessingStep processingStep;
            if (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1) {
                processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).SelectedItem;
            } else {
                processingStep = null;
            }
            for (int i = 0; i < tsmiAdd.DropDownItems.Count; i++) {
                tsmiAdd.DropDownItems[i].Enabled = (application != null);
            }
            tsmiCancel.Checked = (processingStep != null && processingStep.ErrorTreatment == ErrorTreatment.Cancel);
            tsmiIgnore.Checked = (processingStep != null && processingStep.ErrorTreatment == ErrorTreatment.Ignore);
            tsmiOnePositionDown.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1 && ((System.Windows.Forms.ListControl)lb).SelectedIndex < ((System.Windows.Forms.ListBox)lb).Items.Count - 1);
            tsmiOnePositionUp.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex > 0);
            tsmiEditArguments.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1);
            tsmiCancel.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1);
            tsmiDelete.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1);
            tsmiIgnore.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1);
            tsmiRename.Enabled = (((System.Windows.Forms.ListControl)lb).SelectedIndex != -1);
        }

        private void UpdateHorizontalExtent() {
            int num = 0;
            for (int i = 0; i < ((System.Windows.Forms.ListBox)lb).Items.Count; i++) {
                ProcessingStep processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).Items[i];
                string argumentString = GetArgumentString(processingStep);
                System.Drawing.Rectangle rectangle = VisualComponent.MeasureStringExact(processingStep.Name, hFont);
                System.Drawing.Rectangle rectangle2 = VisualComponent.MeasureStringExact(argumentString, lFont);
                if (rectangle2.Width > num) {
                    num = rectangle2.Width;
                }
                if (rectangle.Width > num) {
                    num = rectangle.Width;
                }
            }
            num += iconSize;
            num += 3 * hMargin;
            ((System.Windows.Forms.ListBox)lb).HorizontalExtent = num;
        }

        private ProcessingStep[] GetProcessingSteps() {
            ProcessingStep[] processingSteps = new ProcessingStep[((System.Windows.Forms.ListBox)lb).Items.Count];
            for (int i = 0; i < ((System.Windows.Forms.ListBox)lb).Items.Count; i++) {
                ProcessingStep processingStep = (ProcessingStep)((System.Windows.Forms.ListBox)lb).Items[i];
                processingSteps[i] = processingStep;
            }
            return processingSteps;
        }

        private void SetProcessingSteps(ProcessingStep[] processingSteps) {
            ((System.Windows.Forms.ListBox)lb).Items.Clear();
            if (processingSteps != null) {
                foreach (ProcessingStep processingStep in processingSteps) {
                    if (processingStep != null) {
                        ((System.Windows.Forms.ListBox)lb).Items.Add(processingStep);
                    }
                }
            }
            if (((System.Windows.Forms.ListBox)lb).Items.Count > 0) {
                lb.SetStyle(ControlStyles.UserPaint, false);
            } else {
                lb.SetStyle(ControlStyles.UserPaint, true);
            }
            UpdateHorizontalExtent();
        }
	}
}
