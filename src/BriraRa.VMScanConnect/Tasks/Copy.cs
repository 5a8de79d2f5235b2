using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SharpAccessory;
using System.IO;
using BriraRa.InteropCore;
using SharpAccessory.Imaging;
using SharpAccessory.CognitionMaster.Professional;
using SharpAccessory.Resources;
using SharpAccessory.VisualComponents;
using System.Drawing;
using System.Windows.Forms;
using SharpAccessory.Collections;
using SharpAccessory.IO;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using BriraRa.Tools.Logging;
namespace BriraRa.VMScanConnect.Tasks
{
    /// <summary>
    /// This task copies the slide and its parent folder to a defined destination folder.
    /// </summary>
    public sealed class  Copy : Task
    {

        #region Fields

        private FolderBrowserBar fbbDestinationPath;
        private CheckBox cbDeleteSourceFiles;
        private CheckBox cbContinueWithCopy;

        private Label lblDestinationPath;


        private HSeparator separator;
        private ToolButton tbAccept;
        private ToolButton tbCancel;

        private Label lblWatermark;
        private Panel pnlClient;
        private List<FolderBrowserBar> browserBars;
        private Panel pnlConditionalDest;
        private Button btnAddDest;
        private HSeparator separator2;
        private HSeparator separator3;
        private Panel pnlCopyOptions;
        private RadioButton rbCoNothing;
        private RadioButton rbCoRename;
        private RadioButton rbCoOverwrite;
        private Label lblRenameString;
        private TextBox tbRenameString;
        private Label lblOFileOptions;
        private Label lblCopyFileOptions;
        private KeyValueCollection arguments;
        private Logger<Copy> logger;
        #endregion

        #region Definitions

        private enum CopyOption
        {
            Nothing = 0,
            Overwrite = 1,
            Rename = 2
        }

        private const int BUFFER_SIZE = 1048576;//1MB

        private const string DeleteSourceFiles = "Copy.DeleteSourceFiles";
        private const string ContinueWithCopy = "Copy.ContinueWithCopy";
        private const string DestinationPath = "Copy.DestinationPath";
        private const string DefaultText = "Copy.DefaultText";
        private const string Success = "Copy.Success";
        private const string Accept = "Copy.Accept";
        private const string Cancel = "Copy.Cancel";
        private const string AddDest = "Copy.AddDest";
        private const string ConditionalDestPath = "Copy.ConditionalDestPath";
        private const string Condition = "Copy.Condition";
        private const string DefaultInfo = "Copy.DefaultInfo";
        private const string PriorityInfo = "Copy.PriorityInfo";
        private const string CoNothing = "Copy.CoNothing";
        private const string CoRename = "Copy.CoRename";
        private const string CoOverwrite = "Copy.CoOverwrite";
        private const string RenameStringLabel = "Copy.RenameStringLabel";
        private const string Error = "Copy.Error";
        private const string ErrorString = "Copy.ErrorString";
        private const string CancelCopying = "Copy.CancelCopying";
        private const string RenamedSlide = "Copy.RenamedSlide";
        private const string OFileOptionsLabel = "Copy.OFileOptionsLabel";
        private const string CopyFileOptionsLabel = "Copy.CopyFileOptionsLabel";

        /// <summary>
        /// Argument keys: "DestinationPath" is the default target. Conditional entries use
        /// "DestinationPath_n" and "Condition_n", numbered from 1 with no gaps.
        /// </summary>
        private const string pathConst = "DestinationPath";
        private const string condConst = "Condition_";
        #endregion

        #region Constructor

        /// <summary>Initializes a new instance of the Copy class.</summary>
        public Copy()
            : base()
        {
            logger = LogManager.Instance().GetLogger<Copy>();
            logger.Info("Initialize ...");

            // Holds one browser bar per conditional entry, in the same order as the entry panels
            // in pnlConditionalDest.
            browserBars = new List<FolderBrowserBar>();

            Icon = TangoIconSet.LoadIcon(TangoIcon.MediaRecord);
            Name = Internals.Strings[DefaultText];

            ((ScrollableControl)Control).DockPadding.All = (int)(3f * VisualComponent.OptimalScalingFactor);

            #region ToolbarButtons

            tbCancel = new ToolButton();
            tbCancel.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Cancel);

            tbCancel.Text = Internals.Strings[Cancel];
            tbCancel.Click += delegate(object sender, EventArgs e)
                             {
                                ShowPlugin("ChainEditor");
                             };

            tbAccept = new ToolButton();
            tbAccept.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Ok);
            tbAccept.Text = Internals.Strings[Accept];

            tbAccept.Click += delegate(object sender, EventArgs e)
                              {
                                 AcceptGoBack();
                              };

            #endregion
            pnlClient = new Panel();
            pnlClient.BorderStyle = BorderStyle.FixedSingle;
            pnlClient.BackColor = Color.White;
            pnlClient.Dock = DockStyle.Fill;
            pnlClient.Parent = Control;
            pnlClient.ClientSizeChanged += OnClientSizeChanged;
            pnlClient.AutoScroll = true;
            lblDestinationPath = new Label();
            lblDestinationPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Widths come from the panel's current client width. The right anchor then keeps these
            // controls stretched when the panel resizes.
            lblDestinationPath.SetBounds(18, 24, pnlClient.ClientSize.Width - 36, 15);
            lblDestinationPath.Text = Internals.Strings[DestinationPath] + " " + Internals.Strings[DefaultInfo] ;
            lblDestinationPath.Parent = pnlClient;

            fbbDestinationPath = new FolderBrowserBar();
            fbbDestinationPath.Left = (int)(20f * VisualComponent.OptimalScalingFactor);
            fbbDestinationPath.Top = (int)(40f * VisualComponent.OptimalScalingFactor);
            fbbDestinationPath.BorderStyle = BorderStyle.FixedSingle;
            fbbDestinationPath.Dock = DockStyle.None;
            fbbDestinationPath.Parent = pnlClient;
            

            separator = new HSeparator();
            separator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            separator.SetBounds(20, 90, pnlClient.ClientSize.Width - 40, 2);
            separator.Parent = pnlClient;

            pnlConditionalDest = new Panel();
            pnlConditionalDest.Parent = pnlClient;
            // It starts one pixel high; PerformLayout sets 150 pixels per conditional entry and
            // moves everything below it.
            pnlConditionalDest.SetBounds(20, 110, pnlClient.ClientSize.Width - 40, 1);


            btnAddDest = new Button();
            btnAddDest.Click += AddConditionalDest;
            btnAddDest.Text = Internals.Strings[AddDest];
            btnAddDest.SetBounds(20, pnlConditionalDest.Bottom , 250, 25);
            btnAddDest.Parent = pnlClient;

            separator2 = new HSeparator();
            separator2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            separator2.SetBounds(20, btnAddDest.Bottom + 20, pnlClient.ClientSize.Width - 40, 2);
            separator2.Parent = pnlClient;

            lblOFileOptions = new Label();
            lblOFileOptions.Text = Internals.Strings[OFileOptionsLabel];
            lblOFileOptions.SetBounds(20, separator2.Bottom + 20, 500, 20);
            lblOFileOptions.Parent = pnlClient;
            lblOFileOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            cbContinueWithCopy = new CheckBox();
            cbContinueWithCopy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbContinueWithCopy.SetBounds(20, lblOFileOptions.Bottom + 20, pnlClient.ClientSize.Width - 100, 20);
            cbContinueWithCopy.Text = Internals.Strings[ContinueWithCopy];
            cbContinueWithCopy.Parent = pnlClient;
            cbContinueWithCopy.CheckedChanged += OnCopyOptionsChanged;

            cbDeleteSourceFiles = new CheckBox();
            cbDeleteSourceFiles.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbDeleteSourceFiles.SetBounds(20, cbContinueWithCopy.Bottom, pnlClient.ClientSize.Width - 100, 20);
            cbDeleteSourceFiles.Text = Internals.Strings[DeleteSourceFiles];
            cbDeleteSourceFiles.Parent = pnlClient;
            cbDeleteSourceFiles.CheckedChanged += OnCopyOptionsChanged;

            separator3 = new HSeparator();
            separator3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            separator3.SetBounds(20, cbDeleteSourceFiles.Bottom + 20, pnlClient.ClientSize.Width - 40, 2);
            separator3.Parent = pnlClient;

            lblCopyFileOptions = new Label();
            lblCopyFileOptions.Text = Internals.Strings[CopyFileOptionsLabel];
            lblCopyFileOptions.SetBounds(20, separator3.Bottom + 20, 500, 20);
            lblCopyFileOptions.Parent = pnlClient;
            lblCopyFileOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            pnlCopyOptions = new Panel();
            pnlCopyOptions.Parent = pnlClient;
            pnlCopyOptions.SetBounds(20, lblCopyFileOptions.Bottom + 20, 500, 100);

            rbCoNothing = new RadioButton();
            rbCoNothing.Parent = pnlCopyOptions;
            rbCoNothing.Text = Internals.Strings[CoNothing];
            rbCoNothing.SetBounds(0, 0, 200, 20);

            rbCoRename = new RadioButton();
            rbCoRename.Parent = pnlCopyOptions;
            rbCoRename.Text = Internals.Strings[CoRename];
            rbCoRename.SetBounds(0, 25, 200, 20);

            rbCoOverwrite = new RadioButton();
            rbCoOverwrite.Parent = pnlCopyOptions;
            rbCoOverwrite.Text = Internals.Strings[CoOverwrite];
            rbCoOverwrite.SetBounds(0, 50, 200, 20);

            lblRenameString = new Label();
            lblRenameString.Parent = pnlCopyOptions;
            lblRenameString.Text = Internals.Strings[RenameStringLabel];
            lblRenameString.Left = 200;
            lblRenameString.Top = 27;
            lblRenameString.Width = 140;

            tbRenameString = new TextBox();
            tbRenameString.Parent = pnlCopyOptions;
            tbRenameString.Left = lblRenameString.Right;
            tbRenameString.Top = 25;
            tbRenameString.Width = 150;


            // Added last so the docked watermark sits behind the other controls in z-order.
            lblWatermark = new Label();
            lblWatermark.Padding = new Padding((int)(10f * VisualComponent.OptimalScalingFactor));
            lblWatermark.Font = new Font("Microsoft Sans Serif", 36f);
            lblWatermark.Text = Internals.Strings[DefaultText];

            lblWatermark.TextAlign = ContentAlignment.BottomRight;
            lblWatermark.ForeColor = Color.LightGray;
            lblWatermark.Dock = DockStyle.Fill;
            lblWatermark.Parent = pnlClient;

            PerformLayout();
            logger.Info("Initializing finished");
        }
        #endregion

        #region Methods

        public override void EditArguments(ProcessingStep processingStep)
        {
            Text = processingStep.Name;
            ShowPlugin(GetType().FullName, processingStep.Arguments);
        }

        /// <summary> Task execution </summary>
        /// <param name="p"> Parameter object containing necassary values to excecute the current task. </param>
        public override void Execute( TaskExecutionParams p )
        {
            // Execute expects the keys AcceptGoBack writes: two "True"/"False" flags and a
            // CopyOption name.
            bool deleteSourceFiles = bool.Parse(p.Arguments["DeleteSourceFiles"]);
            bool continueWithCopy = bool.Parse(p.Arguments["ContinueWithCopy"]);
            // Unlike in OnShow, the option name is parsed case-insensitively here.
            CopyOption option = (CopyOption)Enum.Parse(typeof(CopyOption), p.Arguments["CopyOption"], true);
            // The rename pattern falls back to " (%i%)" when it is blank or lacks %i%.
            string replaceString = string.IsNullOrWhiteSpace(p.Arguments["RenameString"]) || !p.Arguments["RenameString"].Contains("%i%") ? " (%i%)" : p.Arguments["RenameString"];
            string slideName = GetSlideName(p);

            string destinationPath = GetDestinationPath(p);
            string filename = GetNewPath(p.Process.Wsi, p.Process.Wsi, destinationPath, p.Process.Timestamp);
            // The slide name must contain a dot; without one, LastIndexOf gives -1 and Substring
            // throws.
            string slideNameWithoutExtension = slideName.Substring(0, slideName.LastIndexOf('.'));
            //this is the path, where an MIRAX-Slide would be saved either an already existing folder or a new one.
            string slideDirectory = Path.Combine(destinationPath, slideNameWithoutExtension);

            // A conflict is either a folder named like the slide or any file with its base name
            // anywhere below the destination. For "s1.mrxs", "sub\s1.txt" also counts.
            int i = 0;
            //if the folder already exists or one file in the target folder (the folder is created while copying the files)
            if (Directory.Exists(slideDirectory) || Directory.GetFiles(destinationPath, slideNameWithoutExtension + ".*", SearchOption.AllDirectories).Any())
            {

                // "Nothing" logs a warning and skips the copy entirely.
                if (option == CopyOption.Nothing)
                {

                    p.Process.Log.Append(slideName, p.Name, Log.Warning, Internals.Strings[CancelCopying]);
                    return;
                }
                else if (option == CopyOption.Rename)
                {


                    string iStr = "";
                    // Tries counters 1, 2, … until no folder or file carries the suffix. With "
                    // (%i%)", "s1" becomes "s1 (1)", then "s1 (2)".
                    do
                    {
                        i++;
                        iStr = replaceString.Replace("%i%", i.ToString());
                    } while (Directory.Exists(slideDirectory + iStr) || Directory.GetFiles(destinationPath, slideNameWithoutExtension + iStr + ".*", SearchOption.AllDirectories).Any());

                    if (!string.IsNullOrWhiteSpace(iStr))
                    {
                        // The source is renamed in place before copying, so CopySlide then copies
                        // the files under the new name.
                        RenameSlide(iStr, p);
                        p.Process.Log.Append(slideName, p.Name, Log.Ok, Internals.Strings[RenamedSlide] + p.Process.Wsi);
                    }

                }//else it is overwrite -> just use the default copy command
            }
            
            // Overwrite needs no extra step: CopySlide replaces same-named files at the target.
            CopySlide(p, destinationPath);
        }
        #region UIEvents

        protected override void OnPreviewCmdKey(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnPreviewCmdKey(e);

            // Return and Escape are marked handled only while the path text box is shown. They
            // close it with false and true respectively.
            if (fbbDestinationPath.IsTextBoxVisible && e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                fbbDestinationPath.HideTextBox(false);
            }
            if (fbbDestinationPath.IsTextBoxVisible && e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                fbbDestinationPath.HideTextBox(true);
            }
        }


        protected override void OnShow(SharpAccessory.GenericBusinessClient.Plugging.ShowEventArgs e)
        {
            base.OnShow(e);
            if (e.Argument is KeyValueCollection)
            {
                // The step's own collection is kept, so AcceptGoBack writes straight into it.
                arguments = (KeyValueCollection)e.Argument;

                // Cleared first so reopening the editor does not add the conditional entries a
                // second time.
                ClearAll();
                if (arguments.ContainsKey(pathConst))
                {
                    // Text that is not a valid directory path leaves no selection instead of
                    // failing the editor.
                    try
                    {
                        fbbDestinationPath.SelectedPath = new DirectoryInfo(arguments[pathConst]);
                    }
                    catch (Exception)
                    {
                        fbbDestinationPath.SelectedPath = null;
                    }
                }
                else
                {
                    fbbDestinationPath.SelectedPath = null;
                }
                //reading the additional conditional arguments
                for (int i = 0; i < arguments.Count; i++)
                {
                    // Index i+1 is probed up to arguments.Count, which always exceeds the highest
                    // entry number because each entry uses at least one key. Indexes with neither
                    // key are skipped.
                    string condition = null;
                    string path = null;
                    if (arguments.ContainsKey(condConst + (i + 1)))
                        condition = arguments[condConst + (i + 1)];
                    if (arguments.ContainsKey(pathConst + "_" + (i + 1)))
                        path = arguments[pathConst + "_" + (i + 1)];
                    if (condition != null || path != null)
                        CreateConditionalElement(condition, path);
                }

                // Defaults when a flag is missing: keep source files, continue with the copy.
                cbDeleteSourceFiles.Checked = arguments.TryParseBool("DeleteSourceFiles",false);
                cbContinueWithCopy.Checked = arguments.TryParseBool("ContinueWithCopy",true);

                tbRenameString.Text = arguments.ContainsKey("RenameString") ? arguments["RenameString"] : " (%i%)";
                if (arguments.ContainsKey("CopyOption"))
                {
                    // This parse is case-sensitive, and an unrecognised name throws.
                    switch ((CopyOption)Enum.Parse(typeof(CopyOption), arguments["CopyOption"]))
                    {
                        case CopyOption.Nothing:
                            rbCoNothing.Select();
                            break;
                        case CopyOption.Rename:
                            rbCoRename.Select();
                            break;
                        case CopyOption.Overwrite:
                            rbCoOverwrite.Select();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A step without a stored option starts on "Nothing".
                    rbCoNothing.Select();
                }
                PerformLayout();
            }
        }

        /// <summary>Creates and returns an array of toolbar buttons to be displayed by the parent container.</summary>
        /// <returns>An array of toolbar buttons.</returns>
        protected override ToolButton[] GetToolButtons()
        {
            return new ToolButton[] { tbCancel, tbAccept };
        }

        #endregion UIEvents

        /// <summary>Renames the slide and inserts a new String to its name into the given position.</summary>
        /// <param name="insertString">The String to be inserted into the name.</param>
        /// <param name="p">The TaskExecutionParams containing the necessary values.</param>
        private void RenameSlide(string insertString, TaskExecutionParams p)
        {
            string slideName = GetSlideName(p);
            string slideNameWithoutExtension = slideName.Substring(0, slideName.LastIndexOf('.'));
            // The suffix goes before the extension: "C:\scans\s1.mrxs" with " (1)" gives
            // "C:\scans\s1 (1).mrxs".
            string filename = p.Process.Wsi.Insert(p.Process.Wsi.LastIndexOf('.'), insertString);
            FileInfo info = new FileInfo(p.Process.Wsi);
            string parentPath = info.DirectoryName;
            //the slide is stored in a folder with the same name as the id
            //mirax slides also have a folder in the slide file folder with the same name as the id
            if (info.Directory.Name == slideNameWithoutExtension)
            {
                //change the name of the containing folder
                Directory.Move(info.DirectoryName, info.DirectoryName + insertString);
                // When the slide sits in a folder named like it, that folder is renamed first, so
                // the path is rebuilt: "C:\scans\s1\s1.mrxs" becomes "C:\scans\s1 (1)\s1
                // (1).mrxs".
                filename = Path.Combine(parentPath + insertString, filename.Substring(parentPath.Length + 1));
                parentPath = info.DirectoryName + insertString;

            }
            //change the names of the slides files inside the containting folder
            foreach (string f in Directory.GetFiles(parentPath, slideName + "*", SearchOption.AllDirectories))
                File.Move(f, f.Insert(f.LastIndexOf('.'), insertString));

            //foreach dir (e.g mirax-folder) change to new Name
            //this is only a try and does not have any influence on the created wsi's file creation
            foreach (string dir in Directory.GetDirectories(parentPath, slideName + "*", SearchOption.TopDirectoryOnly))
            {
                // The suffix goes after the base name, so "s1.mrxs_Hotspots" becomes "s1
                // (1).mrxs_Hotspots".
                Directory.Move(dir, dir.Insert(dir.LastIndexOf(slideNameWithoutExtension) + slideNameWithoutExtension.Length, insertString));
            }

            //rename the second folder assosciated with mirax slides in same order else the wsi file cannot find the mirax files
            //mirax has two folders with the same name in the slides parentfolder and one (maybe empty) with the name of the slide in its slidename-folder
            if (filename.EndsWith(".mrxs"))
            {
                // The Mirax data folder "s1" does not match the "s1.mrxs*" patterns above, so it
                // is renamed here, after the files.
                var oldFile = Directory.GetDirectories(parentPath, slideNameWithoutExtension, SearchOption.TopDirectoryOnly).FirstOrDefault();
                if (!string.IsNullOrEmpty(oldFile))
                {
                    Directory.Move(oldFile, oldFile + insertString);
                }
            }
            
            // Wsi is updated only after all moves, so later code and CopySlide use the renamed
            // path.
            p.Process.Wsi = filename;
        }

        /// <summary>Copies the given slide and its folder(s) to the given target path.</summary>
        /// <param name="p">The TaskExecutionParams containing the necessary values.</param>
        private void CopySlide(TaskExecutionParams p, string destinationPath)
        {
            // If the slide sits in a folder named like it, that whole folder is copied or moved
            // into the destination. Otherwise the matching files and folders beside it are.
            string slideName = GetSlideName(p);
            string slideNameWithoutExtension = slideName.Substring(0, slideName.LastIndexOf('.'));
            FileInfo info = new FileInfo(p.Process.Wsi);
            DirectoryInfo parentDir = info.Directory;
            //the slide is stored in a folder with the same name as the id
            var slideInSeparateDirectory = parentDir.Name == slideNameWithoutExtension;

            // DeleteSourceFiles turns the copy into a move. ContinueWithCopy points Wsi at the
            // target afterwards, "D:\dest\s1\s1.mrxs" or "D:\dest\s1.mrxs".
            var deleteSourceFiles = Boolean.Parse(p.Arguments["DeleteSourceFiles"]);
            var continueWithCopy = Boolean.Parse(p.Arguments["ContinueWithCopy"]);

            try
            {
                
                if (slideInSeparateDirectory)
                {
                    if (deleteSourceFiles)
                        MoveDirectory(parentDir, destinationPath);
                    else
                        CopyDirectory(parentDir, destinationPath);
                }
                else
                {
                    var files = parentDir.GetFiles(slideName + "*", SearchOption.TopDirectoryOnly);
                    // "s1.mrxs*" catches the slide file and folders such as "s1.mrxs_Hotspots",
                    // but not the Mirax data folder "s1", which is handled separately below.
                    var directories = parentDir.GetDirectories(slideName + "*", SearchOption.TopDirectoryOnly);
                    //files in the scans folder
                    if (deleteSourceFiles)
                    {
                        //first the containing files are moved
                        foreach (FileInfo file in files)
                        {
                            // File.Move does not overwrite, so any file of the same name at the
                            // target is deleted first. Deleting a missing file does not throw.
                            File.Delete(Path.Combine(destinationPath, file.Name));
                            File.Move(file.FullName, Path.Combine(destinationPath, file.Name));
                        }
                        //now the directories in the 'slides' folder are moved
                        foreach (DirectoryInfo directory in directories)
                            MoveDirectory(directory, destinationPath);
                        //for mirax it is now not possible to move the mrxs file because there are two folders with the same name
                        //in the parent folder, so here is an additional move command
                        if (slideName.EndsWith(".mrxs") && Directory.Exists(Path.Combine(parentDir.FullName, slideNameWithoutExtension)))
                            MoveDirectory(new DirectoryInfo(Path.Combine(parentDir.FullName, slideNameWithoutExtension)), destinationPath);
                    }
                    else
                    {
                        //first the containing files are copied
                        foreach (FileInfo file in files)
                            File.Copy(file.FullName, Path.Combine(destinationPath, file.Name), true);
                        //now the directories in the 'slides' folder are copied
                        foreach (DirectoryInfo directory in directories)
                            CopyDirectory(directory, destinationPath);
                        //for mirax it is now not possible to copy the mrxs file because there are two folders with the same name
                        //in the parent folder, so here is an additional copy command
                        if (slideName.EndsWith(".mrxs") && Directory.Exists(Path.Combine(parentDir.FullName, slideNameWithoutExtension)))
                            CopyDirectory(new DirectoryInfo(Path.Combine(parentDir.FullName, slideNameWithoutExtension)), destinationPath);
                    }
                }
            }
            catch (Exception ex)
            {
                //something went wrong, mostly missing drive mappings
                p.Process.Log.Append(p.Process.Wsi, p.Name, Log.Error, ex.Message);
                // Rethrown after logging, so Wsi is not changed and the caller sees the failure.
                throw;
            }

            //continue with copy was activated so the wsi is now saved in the chosen destination path
            if (continueWithCopy)
                p.Process.Wsi = slideInSeparateDirectory ? Path.Combine(destinationPath, parentDir.Name, slideName) : Path.Combine(destinationPath, slideName);

        }

        /// <summary>Moves a given DirectoryInfo object including its subdirectories and inner files to a new destination path.</summary>
        /// <param name="directory">The DirectoryInfo object, that represents the folder to be moved.</param>
        /// <param name="destinationPath">A string containing the path to the target directory.</param>
        private void MoveDirectory(DirectoryInfo directory, string destinationPath)
        {
            // Merges into an existing target folder and replaces same-named files.
            string newPath = Path.Combine(destinationPath, directory.Name);
            Directory.CreateDirectory(newPath);
            foreach (var file in directory.GetFiles())
            {
                File.Delete(Path.Combine(newPath, file.Name));
                File.Move(file.FullName, Path.Combine(newPath, file.Name));
            }
            foreach (var dir in directory.GetDirectories())
                MoveDirectory(dir, newPath);
            // The non-recursive Delete works only because every file and subfolder has already
            // been moved out; its order after the loops matters.
            directory.Delete();
        }


        /// <summary>Copies a given DirectoryInfo object including its subdirectories and inner files to a new destination path.</summary>
        /// <param name="directory">The DirectoryInfo object, that represents the folder to be copied.</param>
        /// <param name="destinationPath">A string containing the path to the target directory.</param>
        private void CopyDirectory(DirectoryInfo directory, string destinationPath)
        {
            // Merges into an existing target folder, overwrites same-named files and leaves the
            // source untouched.
            var destDir = Directory.CreateDirectory(Path.Combine(destinationPath, directory.Name));
            foreach (FileInfo file in directory.GetFiles())
                File.Copy(file.FullName, Path.Combine(destDir.FullName, file.Name), true);

            foreach (DirectoryInfo subDir in directory.GetDirectories())
                CopyDirectory(subDir, destDir.FullName);
        }

        #region UIEvents

        /// <summary> Adjusts the size of the client controls, when the client was sized. </summary>
        /// <param name="sender"> The Object, which sent the event. </param>
        /// <param name="e"> The corresponding EventArgs of the event. </param>
        private void OnClientSizeChanged( object sender, EventArgs e )
        {
            // Keeps equal margins: with Left at 20 scaled pixels, the bar is 40 scaled pixels
            // narrower than the panel.
            fbbDestinationPath.Width = pnlClient.ClientSize.Width - 2 * fbbDestinationPath.Left;
            PerformLayout();
        }

        /// <summary> Checks the dependences of the copy options and sets them, when necessary.  </summary>
        /// <param name="sender"> The Object, which sent the event. </param>
        /// <param name="e"> The corresponding EventArgs of the event. </param>
        private void OnCopyOptionsChanged( object sender, EventArgs e )
        {
            // Deleting implies continuing, and unchecking continue clears delete. A move without
            // continuing would leave Wsi pointing at files that are gone.
            if (sender == cbDeleteSourceFiles && cbDeleteSourceFiles.Checked)
                cbContinueWithCopy.Checked = true;
            if (sender == cbContinueWithCopy && !cbContinueWithCopy.Checked)
                cbDeleteSourceFiles.Checked = false;
        }

        /// <summary> Responds to the click on the ´Accept´-Button. Test the copy options for validation and if the parameters are valid, the changes a saved to the argument object and the process continues. </summary>
        private void AcceptGoBack()
        {
            bool validationError = false;


            // An open path text box is closed before SelectedPath is read.
            if (fbbDestinationPath.IsTextBoxVisible)
                fbbDestinationPath.HideTextBox(false);

            if (this.arguments != null)
            {
                if (fbbDestinationPath.SelectedPath != null)
                {
                    arguments[pathConst] = fbbDestinationPath.SelectedPath.FullName;
                }
                else if (arguments.ContainsKey(pathConst))
                {
                    arguments.Remove(pathConst);
                }
                // Paths, conditions and flags are written before validation. A rejected rename
                // pattern keeps the view open, but only RenameString and CopyOption stay
                // unchanged.
                SaveConditionalArguments();
                this.arguments["DeleteSourceFiles"] = cbDeleteSourceFiles.Checked.ToString();
                this.arguments["ContinueWithCopy"] = cbContinueWithCopy.Checked.ToString();

                string copyOptionRenameString = tbRenameString.Text;
                CopyOption option = this.GetCopyOption();

                if (option == CopyOption.Rename)
                {
                    // Rename needs a pattern containing %i%, the counter Execute replaces.
                    if (string.IsNullOrWhiteSpace(copyOptionRenameString) || !copyOptionRenameString.Contains("%i%"))
                    {
                        MessageBox.Show(Internals.Strings[ErrorString], Internals.Strings[Error], MessageBoxButtons.OK, MessageBoxIcon.Error);
                        validationError = true;
                    }
                }
                if (!validationError)
                {
                    this.arguments["RenameString"] = copyOptionRenameString;
                    this.arguments["CopyOption"] = option.ToString();
                }
            }
            if (!validationError)
                ShowPlugin("ChainEditor");
        }


        /// <summary>Checks, which copy option is selected and returns it.</summary>
        /// <returns>The copy option, that has been checked, or if none, the default option which is 'rename'.</returns>
        private CopyOption GetCopyOption()
        {
            // With no button checked, the option is Rename.
            return rbCoOverwrite.Checked ? CopyOption.Overwrite :
                   rbCoNothing.Checked ? CopyOption.Nothing :
                   CopyOption.Rename;
        }

        #endregion UIEvents

        /// <summary>Calculates the new filepath by replacing the path's base path with the new base path.</summary>
        /// <param name="filename">The slide's filename on the disk.</param>
        /// <param name="wsi">The slide's path.</param>
        /// <param name="destinationPath">The new base path.</param>
        /// <param name="timestamp">The timestamp giving the current date (for placeholders)</param>
        /// <returns>The slide's new path.</returns>
        private string GetNewPath(string filename, string wsi, string destinationPath, DateTime timestamp)
        {
            string wsiParentDirectory = WsiIo.GetParentPath(wsi);
            string relativeToParentPath;
            if (filename.Length > wsiParentDirectory.Length)
                relativeToParentPath = filename.Substring(wsiParentDirectory.Length + 1);
            else
                relativeToParentPath = "";
            if (Io.EndsWithPathSeparator(relativeToParentPath))
                relativeToParentPath = relativeToParentPath.Substring(0, relativeToParentPath.Length - 1);
            if (Io.EndsWithPathSeparator(destinationPath))
                destinationPath = destinationPath.Substring(0, destinationPath.Length - 1);

            // The separator is always a backslash. %month% and %day% are padded to two digits, and
            // %user% is the current user name.
            string newPath = destinationPath + @"\" + relativeToParentPath;
            newPath = newPath.Replace("%month%", timestamp.Month.ToString("00"));
            newPath = newPath.Replace("%day%", timestamp.Day.ToString("00"));
            newPath = newPath.Replace("%year%", timestamp.Year.ToString());
            newPath = newPath.Replace("%user%", Environment.UserName);
            return newPath;
        }

        /// <summary>Gets the destination path for the given slide.</summary>
        /// <param name="p">The TaskExecutionParams containing all necessary information.</param>
        /// <returns>The destination path in which the slide should be saved.</returns>
        private string GetDestinationPath(TaskExecutionParams p)
        {
            // Entries are checked in number order and the first hit wins. The scan stops at the
            // first number with neither key, so a gap hides later entries.
            bool incomplete = true;
            int i = 1;
            do
            {
                if (p.Arguments.ContainsKey(pathConst + "_" + i) || p.Arguments.ContainsKey(condConst + i))
                {
                    string path = p.Arguments.ContainsKey(pathConst + "_" + i) ? p.Arguments[pathConst + "_" + i] : null;
                    string conditionStr = p.Arguments.ContainsKey(condConst + i) ? p.Arguments[condConst + i] : null;
                    // An entry with a blank condition matches every slide; an entry without a path
                    // never matches.
                    if (!string.IsNullOrWhiteSpace(conditionStr))
                    {
                        // A condition framed by ^ and $ is a case-sensitive regex. Anything else
                        // is a case-insensitive substring test on the slide name with its
                        // extension.
                        if (path != null && (conditionStr.StartsWith("^") && conditionStr.EndsWith("$") ? CheckByRegex(p, conditionStr) : CheckByText(p, conditionStr)))
                            return path;
                    }
                    else if (path != null)
                        return path;
                }
                else
                {
                    incomplete = false;
                }
                i++;
            } while (incomplete);
            // With no conditional match, the default destination is used.
            return p.Arguments[pathConst];
        }
        /// <summary>Adds a new component(stackpanel) for a new destination path and a condition string.</summary>
        /// <param name="sender">The object responsible for the event.</param>
        /// <param name="e">The EventArgs for this event.</param>
        private void AddConditionalDest(object sender, EventArgs e)
        {
            CreateConditionalElement(null, null);
            PerformLayout();
        }

        private void CreateConditionalElement(string condition, string path)
        {

            Panel pnlItem = new Panel();
            pnlItem.Parent = pnlConditionalDest;
            pnlItem.Dock = DockStyle.Bottom;
            // 150 must stay equal to the per-entry height PerformLayout uses for
            // pnlConditionalDest.
            pnlItem.Height = 150;
            
            Panel pnlHeader = new Panel();
            pnlHeader.Height = 20;
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Parent = pnlItem;

            Label lblCondition = new Label();
            lblCondition.Text = Internals.Strings[Condition];
            lblCondition.Parent = pnlItem;

            lblCondition.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblCondition.SetBounds(0, 30, pnlItem.ClientSize.Width, 20);

            TextBox tbCondition = new TextBox();
            tbCondition.Parent = pnlItem;
            tbCondition.Top = 50;
            tbCondition.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbCondition.Width = pnlItem.Width;
            tbCondition.Text = condition;

            Label lblDestinationPath = new Label();
            lblDestinationPath.Text = Internals.Strings[DestinationPath];
            lblDestinationPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblDestinationPath.Parent = pnlItem;
            lblDestinationPath.SetBounds(0, 85, pnlItem.ClientSize.Width, 20);

            FolderBrowserBar fbb = new FolderBrowserBar();
            fbb.BorderStyle = BorderStyle.FixedSingle;
            fbb.Top = 105;
            fbb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fbb.Parent = pnlItem;
            fbb.Width = pnlItem.Width;
            if (!string.IsNullOrWhiteSpace(path))
            {
                try
                {
                    fbb.SelectedPath = new DirectoryInfo(path);
                }
                catch (Exception)
                {
                    fbb.SelectedPath = null;
                }
            }
            // Added in step with the item panel so SaveConditionalArguments can pair both by
            // index.
            browserBars.Add(fbb);

            Label lblNrOfSubItem = new Label();
            lblNrOfSubItem.Parent = pnlHeader;
            lblNrOfSubItem.Dock = DockStyle.Left;
            lblNrOfSubItem.Width = 500;

            Button btnRemoveDest = new Button();
            btnRemoveDest.BackgroundImage = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Cancel);
            btnRemoveDest.BackgroundImageLayout = ImageLayout.Stretch;
            btnRemoveDest.Dock = DockStyle.Right;
            btnRemoveDest.Width = 20;
            btnRemoveDest.Click += delegate(object sender, EventArgs e)
                {
                    // The panel and its bar are removed together to keep that pairing.
                    pnlConditionalDest.Controls.Remove(pnlItem);
                    browserBars.Remove(fbb);
                    PerformLayout();
                };
            btnRemoveDest.Parent = pnlHeader;
        }

        /// <summary>Performs a layout and adjusts the controls so that it fits well and makes sense.</summary>
        private void PerformLayout()
        {
            if (pnlClient != null)
            {
                if (pnlConditionalDest != null && pnlCopyOptions != null)
                {
                    SetConditionalsHeaderText();
                    pnlConditionalDest.Height = pnlConditionalDest.Controls.Count * 150;
                    btnAddDest.Top = pnlConditionalDest.Bottom + 10;
                    separator2.Top = btnAddDest.Bottom + 20;
                    lblOFileOptions.Top = separator2.Bottom + 20;
                    cbContinueWithCopy.Top = lblOFileOptions.Bottom + 20;
                    cbDeleteSourceFiles.Top = cbContinueWithCopy.Bottom;
                    separator3.Top = cbDeleteSourceFiles.Bottom + 20;
                    lblCopyFileOptions.Top = separator3.Bottom + 20;
                    pnlCopyOptions.Top = lblCopyFileOptions.Bottom + 20;
                    pnlConditionalDest.Width = pnlClient.ClientSize.Width - 40;
                    pnlCopyOptions.Width = pnlClient.ClientSize.Width - 40;
                    this.separator.Width = pnlClient.ClientSize.Width - 40;
                    this.separator2.Width = pnlClient.ClientSize.Width - 40;
                    this.separator3.Width = pnlClient.ClientSize.Width - 40;
                }
            }
        }

        private void SetConditionalsHeaderText()
        {
            var controls = pnlConditionalDest.Controls;
            // Headers are numbered by position, so removing an entry renumbers the rest. Only the
            // first gets the priority note.
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i] is Panel)
                {
                    foreach (var headerControl in ((Panel)controls[i]).Controls)
                    {
                        if (headerControl is Panel)
                        {
                            foreach (var lbl in ((Panel)headerControl).Controls)
                            {
                                if (lbl is Label)
                                {
                                    Label label = (Label)lbl;
                                    label.Text = Internals.Strings[ConditionalDestPath] + " " + (i + 1);
                                    if (i == 0)
                                        label.Text += " " + Internals.Strings[PriorityInfo];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Saves the given changes to the arguments object.</summary>
        private void SaveConditionalArguments()
        {
            var controls = pnlConditionalDest.Controls;
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i] is Panel)
                {
                    TextBox conditionComponent = ((Panel)controls[i]).Controls.OfType<TextBox>().FirstOrDefault();
                    // This relies on browserBars matching the panel order.
                    FolderBrowserBar pathComponent = browserBars.ElementAt(i);
                    if (conditionComponent != null)
                    {
                        // The condition is stored even when empty, which makes the entry
                        // unconditional in GetDestinationPath.
                        arguments[condConst + (i + 1)] = conditionComponent.Text;
                    }
                    if (pathComponent != null && pathComponent.SelectedPath != null)
                        arguments[pathConst + "_" + (i + 1)] = pathComponent.SelectedPath.FullName;
                    else if (arguments.ContainsKey(pathConst + "_" + (i + 1)))
                        arguments.Remove(pathConst + "_" + (i + 1));
                }
            }
            //removing args when too many
            for (int i = controls.Count; i < arguments.Count; i++)
            {
                // Removes the numbered keys left over after the last entry. arguments.Count bounds
                // the old numbering because each entry used at least one key.
                if (arguments.ContainsKey(pathConst + "_" + (i + 1)))
                    arguments.Remove(pathConst + "_" + (i + 1));
                if (arguments.ContainsKey(condConst + (i + 1)))
                    arguments.Remove(condConst + (i + 1));
            }
        }

        private bool CheckByRegex(TaskExecutionParams p, string condition)
        {
            Regex rgx = new Regex(condition);
            return rgx.Match(GetSlideName(p)).Success;
        }

        private bool CheckByText(TaskExecutionParams p, string condition)
        {
            return GetSlideName(p).IndexOf(condition, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>Uses the FileInfo to gets the name of the slide inclunding its extension.</summary>
        /// <param name="p">The TaskExecutionParams containing all necessary information.</param>
        /// <returns>The slides name.</returns>
        private string GetSlideName(TaskExecutionParams p)
        {
            try
            {
                return new FileInfo(p.Process.Wsi).Name;
            }
            catch (Exception ex)
            {
                // A Wsi path FileInfo cannot take is logged against the slide before the exception
                // leaves.
                p.Process.Log.Append(p.Process.Wsi, p.Name, Log.Error, ex.Message);
                throw ex;
            }
        }

        /// <summary>Clears all UI elements.</summary>
        private void ClearAll()
        {
            if (pnlConditionalDest != null)
            {
                // Both lists are cleared together so the panel and browser bar indexes stay
                // paired.
                pnlConditionalDest.Controls.Clear();
            }
            if (browserBars != null)
                browserBars.Clear();
        }
        #endregion
    }
}
