/*
 * Edits the processing chain of an Application in an owner-drawn list box, one row per step, and
 * writes the list back into the application's chain only when Accept is clicked, while Cancel just
 * returns to the "ScanConnect" plugin. OnShow fills the list from steps rebuilt out of a saved
 * buffer of the chain. Task plugins found in OnReady fill the Add submenu in name order and are
 * later matched by full type name to draw icons and edit arguments. Each selection change
 * refreshes the context menu through UpdateContextMenu. Rename, delete and error dialogs run as
 * other plugins, and their follow-up callbacks show this editor again before acting.
 */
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

		/// <summary>
		/// Exact bounding box of "A" in the small font; its X and Y are subtracted when drawing so
		/// the ink, not the text cell, starts at the intended point.
		/// </summary>
		private System.Drawing.Rectangle lLayout;

		private System.Drawing.Rectangle hLayout;

		private readonly System.Drawing.Font lFont;

		private readonly System.Drawing.Font hFont;

		private Application application;

		/// <summary>
		/// Half the large font's height, used as the gap between the name line and the argument
		/// line and as the side inset of the empty-list tip.
		/// </summary>
		private int lMargin;

		private int hMargin;

		/// <summary>
		/// Side of the square the task icon is fitted into, as tall as both text lines plus the gap
		/// between them.
		/// </summary>
		private int iconSize;

		/// <summary>
		/// Null until OnReady; while null, Resolve throws for every name.
		/// </summary>
		private Task[] tasks;

		/// <summary>
		/// Localized hint drawn by OnPaint while the list has no items.
		/// </summary>
		private readonly string tip;

        public ChainEditor() {
            Text = Internals.Strings[Name];
            // Padding is scaled with the display factor, 3 units at factor 1.
            Control.DockPadding.All = (int)(3f * VisualComponent.OptimalScalingFactor);
            tbCancel = new ToolButton();
            tbCancel.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Cancel);
            tbCancel.Text = Internals.Strings[Cancel];
            tbCancel.Click += ((object sender, EventArgs args) => {
                ShowPlugin("ScanConnect");
            });
            tbAccept = new ToolButton();
            tbAccept.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Accept);
            tbAccept.Text = Internals.Strings[Accept];
            tbAccept.Click += ((object sender, EventArgs args) => {
                AcceptGoBack();
            });
            lFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold);
            hFont = new System.Drawing.Font("Microsoft Sans Serif", 14f, System.Drawing.FontStyle.Bold);
            lLayout = VisualComponent.MeasureStringExact("A", lFont);
            hLayout = VisualComponent.MeasureStringExact("A", hFont);
            // With, say, a large-font height of 18 and a small-font height of 10, lMargin is 9,
            // hMargin is 18 and iconSize is 10 + 18 + 9 = 37.
            lMargin = hLayout.Height / 2;
            hMargin = hLayout.Height;
            iconSize = lLayout.Height + hLayout.Height + lMargin;
            tip = Internals.Strings[Tip];
            tsmiAdd = new ToolStripMenuItem();
            tsmiAdd.Text = Internals.Strings[Add];
            tsmiEditArguments = new ToolStripMenuItem();
            tsmiEditArguments.Text = Internals.Strings[EditArguments];
            // Step-specific items start disabled; UpdateContextMenu enables them once a row is
            // selected.
            tsmiEditArguments.Enabled = false;
            tsmiEditArguments.Click += ((object sender, EventArgs args) => {
                OnClickEditArgumentsItem();
            });
            tsmiRename = new ToolStripMenuItem();
            tsmiRename.Text = Internals.Strings[Rename];
            tsmiRename.Enabled = false;
            tsmiRename.Click += ((object sender, EventArgs args) => {
                OnClickRenameItem();
            });
            tsmiIgnore = new ToolStripMenuItem();
            tsmiIgnore.Text = Internals.Strings[Ignore];
            tsmiIgnore.Enabled = false;
            tsmiIgnore.Click += ((object sender, EventArgs args) => {
                SetErrorTreatment(ErrorTreatment.Ignore);
            });
            tsmiCancel = new ToolStripMenuItem();
            tsmiCancel.Text = Internals.Strings[Cancel];
            tsmiCancel.Enabled = false;
            tsmiCancel.Click += ((object sender, EventArgs args) => {
                SetErrorTreatment(ErrorTreatment.Cancel);
            });
            tsmiErrorTreatment = new ToolStripMenuItem();
            tsmiErrorTreatment.Text = Internals.Strings[ErrorTreatmentName];
            tsmiErrorTreatment.DropDownItems.Add(tsmiIgnore);
            tsmiErrorTreatment.DropDownItems.Add(tsmiCancel);
            tsmiOnePositionUp = new ToolStripMenuItem();
            tsmiOnePositionUp.Text = Internals.Strings[OnePositionUp];
            tsmiOnePositionUp.Enabled = false;
            tsmiOnePositionUp.Click += ((object sender, EventArgs args) => {
                MoveOnePositionUp();
            });
            tsmiOnePositionDown = new ToolStripMenuItem();
            tsmiOnePositionDown.Text = Internals.Strings[OnePositionDown];
            tsmiOnePositionDown.Enabled = false;
            tsmiOnePositionDown.Click += ((object sender, EventArgs args) => {
                MoveOnePositionDown();
            });
            tsmiDelete = new ToolStripMenuItem();
            tsmiDelete.Text = Internals.Strings[Delete];
            tsmiDelete.Enabled = false;
            tsmiDelete.Click += ((object sender, EventArgs args) => {
                PromptDeleteStep();
            });
            cms = new ContextMenuStripEx();
            cms.Items.Add(tsmiAdd);
            cms.Items.Add(new ToolStripSeparator());
            cms.Items.Add(tsmiEditArguments);
            cms.Items.Add(tsmiRename);
            cms.Items.Add(new ToolStripSeparator());
            cms.Items.Add(tsmiErrorTreatment);
            cms.Items.Add(new ToolStripSeparator());
            cms.Items.Add(tsmiOnePositionUp);
            cms.Items.Add(tsmiOnePositionDown);
            cms.Items.Add(new ToolStripSeparator());
            cms.Items.Add(tsmiDelete);
            lb = new SharpAccessory.VisualComponents.ListBoxEx();
            // Row height is both text lines plus the gap plus hMargin above and below, e.g. 10 +
            // 18 + 36 + 9 = 73 with the numbers above.
            lb.ItemHeight = lLayout.Height + hLayout.Height + 2 * hMargin + lMargin;
            lb.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            lb.SetStyle(ControlStyles.ResizeRedraw, true);
            // UserPaint starts on so the Paint handler can draw the tip over the empty list;
            // AddStep and SetProcessingSteps turn it off when items exist, and a delete that
            // empties the list turns it back on.
            lb.SetStyle(ControlStyles.UserPaint, true);
            lb.BorderStyle = BorderStyle.FixedSingle;
            lb.DrawMode = DrawMode.OwnerDrawFixed;
            lb.HorizontalScrollbar = true;
            lb.IntegralHeight = false;
            lb.ContextMenuStrip = cms;
            lb.Dock = DockStyle.Fill;
            lb.Parent = Control;
            lb.SelectedIndexChanged += ((object sender, EventArgs args) => {
                UpdateContextMenu();
            });
            lb.MouseDoubleClick += ((object sender, MouseEventArgs args) => {
                OnClickEditArgumentsItem();
            });
            // Selects the row under the pointer on any button, so a right-click picks the row
            // before the context menu opens; a click on empty space gives -1 and clears the
            // selection.
            lb.MouseDown += OnMouseDown;
            lb.DrawItem += OnDrawItem;
            lb.KeyDown += OnKeyDown;
            lb.Paint += OnPaint;
        }

        protected override void OnReady(EventArgs e) {
            base.OnReady(e);
            // Task discovery waits for OnReady so the other plugins can be found; before this the
            // Add submenu is empty.
            tasks = FindAddTasks();
        }

        protected override void OnShow(ShowEventArgs e) {
            base.OnShow(e);
            // Only a show carrying an Application reloads the list; the dialog follow-ups show
            // this plugin again without one, so edits made so far stay in place.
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
            // Index is -1 when the list has nothing to draw.
            if (e.Index == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)lb.Items[e.Index];
            Task task = null;
            try {
                task = Resolve(processingStep.Task);
            } catch (Exception) {
            }
            string argumentString = GetArgumentString(processingStep);
            e.DrawBackground();
            if (task != null && task.Icon != null) {
                // The icon is fitted into the iconSize square and placed hMargin in from the row's
                // left and top edges.
                System.Drawing.Rectangle optimalImageLayout = VisualComponent.GetOptimalImageLayout(task.Icon.Size, new System.Drawing.Size(iconSize, iconSize));
                int x = e.Bounds.X + hMargin + optimalImageLayout.X;
                int y = e.Bounds.Y + hMargin + optimalImageLayout.Y;
                e.Graphics.DrawImage(task.Icon, x, y, optimalImageLayout.Width, optimalImageLayout.Height);
            }
            // Text starts after the left margin, the icon and a second margin; the name is drawn
            // in the large font on the first line.
            int x2 = e.Bounds.X + 2 * hMargin + iconSize - hLayout.X;
            int y2 = e.Bounds.Y + hMargin - hLayout.Y;
            e.Graphics.DrawString(processingStep.Name, hFont, System.Drawing.Brushes.Black, x2, y2);
            // The argument line sits below the name by the name's height plus lMargin.
            y2 = e.Bounds.Y + hMargin + hLayout.Height + lMargin - lLayout.Y;
            x2 = e.Bounds.X + 2 * hMargin + iconSize - lLayout.X;
            e.Graphics.DrawString(argumentString, lFont, System.Drawing.Brushes.Gray, x2, y2);
        }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyData == Keys.Return) {
                // SuppressKeyPress keeps the list box from also acting on Return or Delete.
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
            lb.SelectedIndex = lb.IndexFromPoint(e.Location);
        }

        private void OnPaint(object sender, PaintEventArgs e) {
            // The tip is drawn only over an empty list.
            if (lb.Items.Count > 0) {
                return;
            }
            // The tip is centred in the client area narrowed by lMargin on both sides; with a
            // client width of 200 and lMargin 9, width is 182, and a box 150 wide at X 1 gives x =
            // (182 - 150) / 2 - 1 + 9 = 24.
            int width = lb.ClientSize.Width - 2 * lMargin;
            System.Drawing.Rectangle boundingBox = VisualComponent.MeasureStringExact(tip, lFont, width);
            int y = (lb.ClientSize.Height - boundingBox.Height) / 2 - boundingBox.Y;
            int x = (width - boundingBox.Width) / 2 - boundingBox.X + lMargin;
            // The large height keeps wrapped tip lines from being clipped at the bottom.
            System.Drawing.Rectangle layout = new System.Drawing.Rectangle(x, y, width, 32767);
            e.Graphics.DrawString(tip, lFont, System.Drawing.Brushes.LightGray, layout);
        }

        private void AcceptGoBack() {
            // Without a loaded application nothing is written back and the editor only returns.
            if (application != null) {
                application.Chain.ProcessingSteps.Clear();
                // List order becomes the chain's step order.
                application.Chain.ProcessingSteps.AddRange(GetProcessingSteps());
            }
            ShowPlugin("ScanConnect");
        }

        private void AddStep(object sender, EventArgs e) {
            // Each Add submenu item carries its task in Tag, set in FindAddTasks.
            Task task = (Task)((ToolStripMenuItem)sender).Tag;
            // The step stores the task's full type name, which Resolve later matches against the
            // discovered tasks.
            ProcessingStep item = new ProcessingStep(task.Name, task.GetType().FullName);
            int index;
            // A new step goes right after the selected row, e.g. at index 3 when row 2 is
            // selected, or at the end when nothing is selected.
            if (lb.SelectedIndex != -1) {
                index = lb.SelectedIndex + 1;
            } else {
                index = lb.Items.Count;
            }
            lb.Items.Insert(index, item);
            // With at least one item the default owner-draw path replaces the tip painting.
            lb.SetStyle(ControlStyles.UserPaint, false);
            UpdateHorizontalExtent();
            // Selecting the new row raises SelectedIndexChanged, which refreshes the context menu.
            lb.SelectedIndex = index;
        }

        private void OnClickEditArgumentsItem() {
            if (lb.SelectedIndex == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)lb.SelectedItem;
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
            if (lb.SelectedIndex == -1) {
                return;
            }
            ProcessingStep processingStep = (ProcessingStep)lb.SelectedItem;
            StringInputDialogParameters stringInputDialogParameters = StringInputDialogParameters.Default;
            stringInputDialogParameters.Label = Internals.Strings[NameName];
            stringInputDialogParameters.Input = processingStep.Name;
            stringInputDialogParameters.Text = Text;
            // The follow-up first brings this editor back, then applies the new name only when the
            // dialog ended with OK.
            stringInputDialogParameters.FollowUp = delegate(DialogResult result, object data, object userState) {
                ShowPlugin(this.GetType().FullName);
                if (result == DialogResult.OK) {
                    processingStep.Name = data.ToString();
                    // The name width may have changed, so the scroll extent is recomputed before
                    // repainting.
                    UpdateHorizontalExtent();
                    lb.Refresh();
                }
            };
            ShowPlugin("StringInputDialog", stringInputDialogParameters);
        }

        private void SetErrorTreatment(ErrorTreatment errorTreatment) {
            if (lb.SelectedIndex != -1) {
                ((ProcessingStep)lb.SelectedItem).ErrorTreatment = errorTreatment;
                // Refreshes the check marks on the Ignore and Cancel items.
                UpdateContextMenu();
            }
        }

        private void MoveOnePositionDown() {
            int selectedIndex = lb.SelectedIndex;
            object selectedItem = lb.SelectedItem;
            // The last row cannot move down; e.g. with 3 rows and row 1 selected, the step is
            // removed and reinserted at 2, and the selection follows it.
            if (selectedIndex != -1 && selectedIndex != lb.Items.Count - 1) {
                lb.Items.RemoveAt(selectedIndex);
                lb.Items.Insert(selectedIndex + 1, selectedItem);
                lb.SelectedIndex = selectedIndex + 1;
            }
        }

        private void MoveOnePositionUp() {
            int selectedIndex = lb.SelectedIndex;
            object selectedItem = lb.SelectedItem;
            // The first row cannot move up; otherwise the step is removed and reinserted one index
            // lower.
            if (selectedIndex != -1 && selectedIndex != 0) {
                lb.Items.RemoveAt(selectedIndex);
                lb.Items.Insert(selectedIndex - 1, selectedItem);
                lb.SelectedIndex = selectedIndex - 1;
            }
        }

        private void PromptDeleteStep() {
            if (lb.SelectedIndex == -1) {
                return;
            }
            // The step is captured before the dialog opens, so the follow-up removes this object
            // even if the selection changes meanwhile.
            ProcessingStep processingStep = (ProcessingStep)lb.SelectedItem;
            MessageDialogParameters messageDialogParameters = MessageDialogParameters.Default;
            messageDialogParameters.Message = Internals.Strings[ReallyDelete];
            messageDialogParameters.Buttons = DialogButtons.YesNo;
            messageDialogParameters.Text = Text;
            messageDialogParameters.FollowUp = delegate(DialogResult result, object data, object userState) {
                ShowPlugin(this.GetType().FullName);
                if (result == DialogResult.Yes) {
                    lb.Items.Remove(processingStep);
                }
                // An emptied list switches UserPaint back on so the tip is shown again.
                if (lb.Items.Count == 0) {
                    lb.SetStyle(ControlStyles.UserPaint, true);
                }
                // The extent is recomputed whether or not the step was deleted.
                UpdateHorizontalExtent();
            };
            ShowPlugin("MessageDialog", messageDialogParameters);
        }

        private Task[] FindAddTasks() {
            // Every plugin found for the Task type gets one entry in the Add submenu and one slot
            // in the returned array, in the order found.
            Plugin[] plugins = FindPlugins(typeof(Task));
            Task[] foundTasks = new Task[plugins.Length];
            for (int i = 0; i < plugins.Length; i++) {
                Task task = (Task)plugins[i];
                ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
                toolStripMenuItem.Text = task.Name;
                toolStripMenuItem.Tag = task;
                toolStripMenuItem.Click += AddStep;
                // Inserting each item at its sorted position keeps the submenu in name order
                // whatever order the plugins arrive in.
                int index = FindOptimalIndex(task.Name);
                tsmiAdd.DropDownItems.Insert(index, toolStripMenuItem);
                foundTasks[i] = task;
            }
            return foundTasks;
        }

        private int FindOptimalIndex(string name) {
            for (int i = 0; i < tsmiAdd.DropDown.Items.Count; i++) {
                // Returns the first position whose text compares equal to or after the name; with
                // "Copy" and "Upload" present, "Rename" goes to index 1, and a name after all of
                // them goes to the end.
                if (tsmiAdd.DropDown.Items[i].Text.CompareTo(name) >= 0) {
                    return i;
                }
            }
            return tsmiAdd.DropDown.Items.Count;
        }

        private string GetArgumentString(ProcessingStep processingStep) {
            // A step without arguments shows the localized "no arguments" text.
            if (processingStep.Arguments.Count == 0) {
                return Internals.Strings[NoArguments];
            }
            string text = "";
            for (int i = 0; i < processingStep.Arguments.Count; i++) {
                KeyValuePair keyValuePair = processingStep.Arguments[i];
                if (i > 0) {
                    text += "; ";
                }
                string value;
                // Keys are compared in lower case, so any casing of "password" is masked; e.g.
                // Host=a and Password=x give "Host=a; Password=****".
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
                    // Tasks are matched by the full name of their runtime type, the same value
                    // AddStep stores in the step.
                    if (task.GetType().FullName == name) {
                        return task;
                    }
                }
            }
            // Also thrown when no tasks have been discovered yet.
            throw new TaskNotFoundException(name);
        }

        private void ShowMessage(string text) {
            MessageDialogParameters messageDialogParameters = MessageDialogParameters.Default;
            messageDialogParameters.Buttons = DialogButtons.OK;
            messageDialogParameters.Text = Text;
            messageDialogParameters.Message = text;
            // The follow-up only brings this editor back after the user confirms.
            messageDialogParameters.FollowUp = delegate(DialogResult result, object data, object userState) {
                ShowPlugin(this.GetType().FullName);
            };
            ShowPlugin("MessageDialog", messageDialogParameters);
        }

        private void UpdateContextMenu() {
            ProcessingStep processingStep;
            if (lb.SelectedIndex != -1) {
                processingStep = (ProcessingStep)lb.SelectedItem;
            } else {
                processingStep = null;
            }
            for (int i = 0; i < tsmiAdd.DropDownItems.Count; i++) {
                // Add entries are enabled only after an Application has been shown, since without
                // one an accept would discard the added steps.
                tsmiAdd.DropDownItems[i].Enabled = (application != null);
            }
            tsmiCancel.Checked = (processingStep != null && processingStep.ErrorTreatment == ErrorTreatment.Cancel);
            tsmiIgnore.Checked = (processingStep != null && processingStep.ErrorTreatment == ErrorTreatment.Ignore);
            // Move down needs a selection that is not the last row; move up needs one that is not
            // the first.
            tsmiOnePositionDown.Enabled = (lb.SelectedIndex != -1 && lb.SelectedIndex < lb.Items.Count - 1);
            tsmiOnePositionUp.Enabled = (lb.SelectedIndex > 0);
            tsmiEditArguments.Enabled = (lb.SelectedIndex != -1);
            tsmiCancel.Enabled = (lb.SelectedIndex != -1);
            tsmiDelete.Enabled = (lb.SelectedIndex != -1);
            tsmiIgnore.Enabled = (lb.SelectedIndex != -1);
            tsmiRename.Enabled = (lb.SelectedIndex != -1);
        }

        private void UpdateHorizontalExtent() {
            int horizontalExtent = 0;
            for (int i = 0; i < lb.Items.Count; i++) {
                ProcessingStep processingStep = (ProcessingStep)lb.Items[i];
                string argumentString = GetArgumentString(processingStep);
                System.Drawing.Rectangle nameBoundingBox = VisualComponent.MeasureStringExact(processingStep.Name, hFont);
                System.Drawing.Rectangle argumentBoundingBox = VisualComponent.MeasureStringExact(argumentString, lFont);
                // The extent is driven by the widest text line of any step, name or argument
                // string.
                if (argumentBoundingBox.Width > horizontalExtent) {
                    horizontalExtent = argumentBoundingBox.Width;
                }
                if (nameBoundingBox.Width > horizontalExtent) {
                    horizontalExtent = nameBoundingBox.Width;
                }
            }
            // Adds the icon and three margins: before the icon, before the text and after it; e.g.
            // widest text 120, iconSize 37 and hMargin 18 give 120 + 37 + 54 = 211.
            horizontalExtent += iconSize;
            horizontalExtent += 3 * hMargin;
            lb.HorizontalExtent = horizontalExtent;
        }

        private ProcessingStep[] GetProcessingSteps() {
            // Returns the list's step objects in display order.
            ProcessingStep[] processingSteps = new ProcessingStep[lb.Items.Count];
            for (int i = 0; i < lb.Items.Count; i++) {
                ProcessingStep processingStep = (ProcessingStep)lb.Items[i];
                processingSteps[i] = processingStep;
            }
            return processingSteps;
        }

        private void SetProcessingSteps(ProcessingStep[] processingSteps) {
            lb.Items.Clear();
            // A null array or null entries are skipped, leaving an empty list or only the present
            // steps.
            if (processingSteps != null) {
                foreach (ProcessingStep processingStep in processingSteps) {
                    if (processingStep != null) {
                        lb.Items.Add(processingStep);
                    }
                }
            }
            // UserPaint is on only while the list is empty, so the tip shows then and the
            // owner-drawn rows show otherwise.
            if (lb.Items.Count > 0) {
                lb.SetStyle(ControlStyles.UserPaint, false);
            } else {
                lb.SetStyle(ControlStyles.UserPaint, true);
            }
            UpdateHorizontalExtent();
        }
	}
}
