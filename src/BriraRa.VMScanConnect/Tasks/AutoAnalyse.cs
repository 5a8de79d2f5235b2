/*
 * Provides a processing-step task with a settings page for hotspot width, height and count, a
 * quantifier, slide identifiers and which analysis results to produce. Its Execute runs the
 * analyser named by the stored quantifier. The constructor builds the toolbar buttons and a panel
 * of fixed-position controls. OnShow copies a step's KeyValueCollection into those controls and
 * keeps a reference to it, and Accept writes the control values back into that same collection
 * before returning to the chain editor. The arguments field is shared state: it stays null until
 * OnShow receives a collection, and the event handlers check it to decide whether stored or
 * default identifiers win.
 */
using SharpAccessory;
using SharpAccessory.Collections;
using SharpAccessory.GenericBusinessClient.VisualComponents;
using SharpAccessory.GenericBusinessClient.Plugging;
using SharpAccessory.Resources;
using SharpAccessory.VisualComponents;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using BriraRa.Resources;
using BriraRa.Tools.Logging;
using BriraRa.VMScanConnect.AutoAnalysing;
using WForms = System.Windows.Forms;

namespace BriraRa.VMScanConnect.Tasks
{
    /// <summary>
    /// Task for automatic analysing
    /// </summary>
    public class AutoAnalyse : Task
    {
        /// <summary>
        /// Per-class logger obtained in the constructor, where it records the start and end of
        /// initialisation.
        /// </summary>
        private BriraRa.Tools.Logging.Logger<AutoAnalyse> logger;

        #region Label
        /// <summary>
        /// These are resource keys looked up through Internals.Strings, not display text;
        /// DefaultText supplies both the task name and the watermark caption.
        /// </summary>
        private const string DefaultText = "AutoAnalyse.DefaultText";
        private const string Success = "AutoAnalyse.Success";
        private const string Accept = "AutoAnalyse.Accept";
        private const string Cancel = "AutoAnalyse.Cancel"; 
        #endregion

        #region Fields

        /// <summary>
        /// Label of hot spot width.
        /// </summary>
        private const string HotspotWidth    = "AutoAnalyse.HotspotWidth";

        /// <summary>
        /// Label of hot spot height.
        /// </summary>
        private const string HotspotHeight   = "AutoAnalyse.HotspotHeight";
        /// <summary>
        /// Label of hot spot count.
        /// </summary>
        private const string HotspotCount    = "AutoAnalyse.HotspotCount";
        /// <summary>
        /// Label of quantifier. 
        /// </summary>
        private const string Quantifier      = "AutoAnalyse.Quantifier";

        /// <summary>
        /// Label of Identifiers.
        /// </summary>
        private const string Identifiers     = "AutoAnalyse.Identifiers";
        /// <summary>
        /// Button 'Accept' (store settings, go to task menu).
        /// </summary>
        private SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton tbAccept;

        /// <summary>Button 'Cancel' (go to task menu, no changes)</summary>
        private SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton tbCancel;

        /// <summary>
        /// Large light-grey caption that fills the client panel behind the settings controls.
        /// </summary>
        private WForms.Label lblWatermark;

        /// <summary>
        /// Fills the task control and is the parent of every settings control built below.
        /// </summary>
        private WForms.Panel pnlClient;

        /// <summary>
        /// Label of hot spot width selection control.
        /// </summary>
        private WForms.Label lblHotspotWidth;

        /// <summary>
        /// Label of hot spot height selection control.
        /// </summary>
        private WForms.Label lblHotspotHeight; 

        /// <summary>
        /// Label of hotspot count selection control. 
        /// </summary>
        private WForms.Label lblHotspotCount;

        /// <summary>
        /// Label of quantifier selection control.
        /// </summary>
        private WForms.Label lblQuantifier;

        /// <summary>
        /// Label of identifier selection control.
        /// </summary>
        private WForms.Label lblIdentifiers;

        /// <summary>
        /// Control for width of hotspot in µm.
        /// </summary>
        private WForms.NumericUpDown nudHotspotWidth;

        /// <summary>
        /// Control for height of hotspot in µm.
        /// </summary>
        private WForms.NumericUpDown nudHotspotHeight;

        /// <summary>
        /// Control for number of hotspot.
        /// </summary>
        private WForms.NumericUpDown nudHotspotCount;

        /// <summary>
        /// Control for selecting the method to evaluate immunohistochemical stained tissue.
        /// </summary>
        private WForms.ComboBox cbQuantifier;

        /// <summary>
        /// Control for manual selecting slides per name.
        /// </summary>
        private WForms.TextBox tbIdentifiers;

        /// <summary>
        /// <para>Contains information about task parameters.</para>
        /// </summary>
        private KeyValueCollection arguments;

        /// <summary>
        /// Master switch for automatic analysis; toggling it enables and sets both result
        /// checkboxes together.
        /// </summary>
        private WForms.CheckBox cbAnalyse;

        /// <summary>
        /// Holds the two result checkboxes, so their bounds are relative to this panel rather than
        /// to pnlClient.
        /// </summary>
        private WForms.Panel pnlAnalyseResults;

        private WForms.CheckBox cbImageResult;

        private WForms.CheckBox cbObjectResult;

        #endregion

        #region Constructors

        /// <summary>
        /// Every control is created here, before any OnShow call, because OnShow, the button
        /// handlers and the event handlers all assume the control fields are already set.
        /// </summary>
        public AutoAnalyse()
        {
            logger = LogManager.Instance().GetLogger<AutoAnalyse>();
            logger.Info("Initialize ... ");
            this.Icon = BriraRaIconSet.LoadIcon(BriraRaIcon.TaskAutoEvaluation, IconSize.Size32x32);
            this.Name = Internals.Strings[DefaultText];

            // Inner margin of 3 pixels scaled for display density, e.g. 6 at a scaling factor of
            // 2.
            this.Control.DockPadding.All = (int)(3 * VisualComponent.OptimalScalingFactor);

            this.CreateControlButtons();
            this.CreateControlPanel();

            logger.Info("Initializing finsished");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Titles the page with the step name and reopens this plugin with the step's own argument
        /// collection, which reaches OnShow as e.Argument so edits land in that step.
        /// </summary>
        public override void EditArguments(ProcessingStep processingStep)
        {
            this.Text = processingStep.Name;
            ShowPlugin(this.GetType().FullName, processingStep.Arguments);
        }

        /// <summary>
        /// Execute task and provides logging information.
        /// </summary>
        /// <param name="p">TaskExecutionParams</param>
        public override void Execute(TaskExecutionParams p)
        {
            // Without a Quantifier argument no analyser runs, and an error entry is written for
            // the slide instead.
            if (p.Arguments.ContainsKey("Quantifier"))
            {
                try
                {
                    // The stored name is parsed case-insensitively, so "ki67" selects Ki67; an
                    // unknown name throws ArgumentException, which is caught below just like any
                    // failure inside the analyser's Run.
                    AnalyserManager.GetAnalyser((AnalyserManager.Quantifier)Enum.Parse(typeof(AnalyserManager.Quantifier), p.Arguments["Quantifier"], true)).Run(p);
                }
                catch (Exception e)
                {
                    // Failures are recorded in the process log against the slide with the
                    // exception message and are not rethrown from Execute.
                    p.Process.Log.Append(p.Process.Wsi, this.Name, "Error", e.Message);
                }
            }
            else
                p.Process.Log.Append(p.Process.Wsi, this.Name, "Error", "Kein Quantifier angegeben");
        }

        protected override SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton[] GetToolButtons()
        {
            return new SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton[] { this.tbCancel, this.tbAccept };
        }

        /// <summary>
        /// Only a KeyValueCollection argument is used; any other argument leaves the controls and
        /// the stored reference as they were.
        /// </summary>
        protected override void OnShow(ShowEventArgs e)
        {
            base.OnShow(e);

            if (e.Argument is KeyValueCollection)
            {
                this.arguments = e.Argument as KeyValueCollection;

                // Missing keys fall back to each control's minimum. A stored number outside the
                // control's range makes the Value setter throw, and non-integer text makes
                // Int32.Parse throw.
                this.nudHotspotHeight.Value = this.arguments.ContainsKey("HotspotHeight") ? Int32.Parse(arguments["HotspotHeight"]) : this.nudHotspotHeight.Minimum;
                this.nudHotspotWidth.Value = this.arguments.ContainsKey("HotspotWidth") ? Int32.Parse(arguments["HotspotWidth"]) : this.nudHotspotWidth.Minimum;
                this.nudHotspotCount.Value = this.arguments.ContainsKey("HotspotCount") ? Int32.Parse(arguments["HotspotCount"]) : this.nudHotspotCount.Minimum;
                // Setting Text to a listed name also changes the selection and fires
                // OnSelectedIndexChanged, which now sees the assigned arguments; the next line
                // then sets the identifiers explicitly either way.
                cbQuantifier.Text = this.arguments.ContainsKey("Quantifier") ? arguments["Quantifier"] : AnalyserManager.Quantifier.Ki67.ToString();
                this.tbIdentifiers.Text = (this.arguments.ContainsKey("Identifiers") ? arguments["Identifiers"] : AnalyserManager.GetDefaultIdentifiers(AnalyserManager.Quantifier.Ki67));
                // Analyse defaults to true and is set before the result boxes. A change to this
                // checkbox fires OnAnalyseCheckedChanged, which overwrites both result boxes; the
                // stored values applied afterwards then take precedence.
                cbAnalyse.Checked = this.arguments.ContainsKey("Analyse") ? Boolean.Parse(arguments["Analyse"]) : true;

                // Stored result flags apply only while Analyse is checked, otherwise they are
                // forced false. A missing key leaves whatever the checked-changed handler or
                // earlier state produced.
                if (this.arguments.ContainsKey("ImageResult"))
                    this.cbImageResult.Checked = this.cbAnalyse.Checked ? Boolean.Parse(arguments["ImageResult"]) : false;

                if (this.arguments.ContainsKey("ObjectResult"))
                    this.cbObjectResult.Checked = this.cbAnalyse.Checked ? Boolean.Parse(arguments["ObjectResult"]) : false;
            }
        }

        /// <summary>
        /// Cancel returns to the chain editor without touching arguments; Accept goes through
        /// AcceptGoBack, which writes the settings first.
        /// </summary>
        private void CreateControlButtons()
        {
            this.tbCancel = new SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton();
            this.tbCancel.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.ArrowLeft);
            this.tbCancel.Text = Internals.Strings[AutoAnalyse.Cancel];
            this.tbCancel.Click += (object sender, EventArgs e) => { this.ShowPlugin("ChainEditor"); };

            this.tbAccept = new SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton();
            this.tbAccept.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Accept);
            this.tbAccept.Text = Internals.Strings[AutoAnalyse.Accept];
            this.tbAccept.Click += (object sender, EventArgs e) =>
            {
                this.AcceptGoBack();
            };
        }

        /// <summary>
        /// Creation order sets z-order: the Fill-docked watermark is added last, so it lies beneath
        /// the fixed-position controls added before it.
        /// </summary>
        private void CreateControlPanel()
        {
            this.pnlClient = new WForms.Panel();
            this.pnlClient.BorderStyle = WForms.BorderStyle.FixedSingle;
            this.pnlClient.BackColor = Color.White;
            this.pnlClient.Dock = WForms.DockStyle.Fill;
            this.pnlClient.Parent = this.Control;
            this.pnlClient.ClientSizeChanged += this.OnClientSizeChanged;

            // These helpers parent their controls to pnlClient, so it must exist before they run.
            CreateHotspotSettingControls();
            CreateQuantifierSettingControls();
            CreateAnalyseSettingControls();

            this.lblWatermark = new WForms.Label();
            this.lblWatermark.Padding = new WForms.Padding((int)(10 * VisualComponent.OptimalScalingFactor));
            this.lblWatermark.Text = Internals.Strings[AutoAnalyse.DefaultText];
            this.lblWatermark.Font = new Font("Microsoft Sans Serif", 36);
            this.lblWatermark.TextAlign = ContentAlignment.BottomRight;
            this.lblWatermark.ForeColor = Color.LightGray;
            this.lblWatermark.Dock = WForms.DockStyle.Fill;
            this.lblWatermark.Parent = pnlClient;
        }

        private void CreateHotspotSettingControls()
        {
            this.lblHotspotWidth = new WForms.Label();
            this.lblHotspotWidth.Text = Internals.Strings[AutoAnalyse.HotspotWidth];
            // Rows sit 60 pixels apart at fixed, unscaled coordinates, with each input placed 20
            // pixels below its label.
            this.lblHotspotWidth.SetBounds(18, 25, 500, 20);
            this.lblHotspotWidth.Parent = pnlClient;

            this.nudHotspotWidth = new WForms.NumericUpDown();
            this.nudHotspotWidth.SetBounds(20, 45, 150, 20);
            this.nudHotspotWidth.Parent = pnlClient;
            // Width is limited to 600 to 3600 in steps of 100 and starts at the minimum; height
            // below uses the same range.
            this.nudHotspotWidth.Maximum = new Decimal(3600);
            this.nudHotspotWidth.Minimum = new Decimal(600);
            this.nudHotspotWidth.Value = new Decimal(600);
            this.nudHotspotWidth.Increment = new Decimal(100);

            this.lblHotspotHeight = new WForms.Label();
            this.lblHotspotHeight.Text = Internals.Strings[AutoAnalyse.HotspotHeight];
            this.lblHotspotHeight.SetBounds(18, 85, 500, 20);
            this.lblHotspotHeight.Parent = pnlClient;

            this.nudHotspotHeight = new WForms.NumericUpDown();
            this.nudHotspotHeight.SetBounds(20, 105, 150, 20);
            this.nudHotspotHeight.Parent = pnlClient;
            this.nudHotspotHeight.Maximum = new Decimal(3600);
            this.nudHotspotHeight.Minimum = new Decimal(600);
            this.nudHotspotHeight.Value = new Decimal(600);
            this.nudHotspotHeight.Increment = new Decimal(100);

            this.lblHotspotCount = new WForms.Label();
            this.lblHotspotCount.Text = Internals.Strings[AutoAnalyse.HotspotCount];
            this.lblHotspotCount.SetBounds(18, 145, 500, 20);
            this.lblHotspotCount.Parent = pnlClient;

            this.nudHotspotCount = new WForms.NumericUpDown();
            this.nudHotspotCount.SetBounds(20, 165, 150, 20);
            this.nudHotspotCount.Parent = pnlClient;
            // No Value is set here. Raising Minimum to 3 lifts the control's default Value of 0 up
            // to 3, so the count starts within its 3 to 15 range.
            this.nudHotspotCount.Maximum = new Decimal(15);
            this.nudHotspotCount.Minimum = new Decimal(3);
        }

        private void CreateQuantifierSettingControls()
        {
            this.lblQuantifier = new WForms.Label();
            this.lblQuantifier.Text = Internals.Strings[AutoAnalyse.Quantifier];
            this.lblQuantifier.SetBounds(18, 205, 500, 20);
            this.lblQuantifier.Parent = pnlClient;

            this.cbQuantifier = new WForms.ComboBox();
            // Items are the enum's names, so a quantifier chosen from this list is always a name
            // that Enum.Parse in Execute can read.
            this.cbQuantifier.Items.AddRange(Enum.GetNames(typeof(AnalyserManager.Quantifier)));
            this.cbQuantifier.SetBounds(20, 225, 150, 20);
            // The handler is attached before SelectedIndex is set, so setting index 0 fires it
            // while tbIdentifiers is still null; SetDefaultIdentifiers guards against that, and
            // the identifiers text is filled explicitly further down.
            this.cbQuantifier.SelectedIndexChanged += this.OnSelectedIndexChanged;
            this.cbQuantifier.SelectedIndex = 0;
            this.cbQuantifier.Parent = this.pnlClient;

            this.lblIdentifiers = new WForms.Label();
            this.lblIdentifiers.Text = Internals.Strings[AutoAnalyse.Identifiers];
            this.lblIdentifiers.SetBounds(18, 265, 500, 20);
            this.lblIdentifiers.Parent = pnlClient;

            this.tbIdentifiers = new WForms.TextBox();
            this.tbIdentifiers.SetBounds(20, 285, 150, 150);
            this.tbIdentifiers.Parent = pnlClient;
            // The initial identifiers are always Ki67's defaults, whichever name sits at index 0.
            this.tbIdentifiers.Text = AnalyserManager.GetDefaultIdentifiers(AnalyserManager.Quantifier.Ki67);
        }

        private void CreateAnalyseSettingControls()
        {
            this.cbAnalyse = new WForms.CheckBox();
            this.cbAnalyse.Text = "Automatisch analysieren";
            this.cbAnalyse.SetBounds(20, 330, 150, 20);
            this.cbAnalyse.Parent = this.pnlClient;
            // cbAnalyse starts unchecked, so the result boxes below begin disabled until OnShow or
            // the user checks it.
            this.cbAnalyse.CheckedChanged += this.OnAnalyseCheckedChanged;

            this.pnlAnalyseResults = new WForms.Panel();
            this.pnlAnalyseResults.Parent = this.pnlClient;
            this.pnlAnalyseResults.SetBounds(20, 360, 500, 100);

            this.cbImageResult = new WForms.CheckBox();
            this.cbImageResult.Text = "Bildreport erstellen";
            this.cbImageResult.Parent = this.pnlAnalyseResults;
            this.cbImageResult.SetBounds(0, 0, 400, 20);
            this.cbImageResult.Enabled = cbAnalyse.Checked;

            this.cbObjectResult = new WForms.CheckBox();
            this.cbObjectResult.Text = "Json Objekt Datei erzeugen";
            this.cbObjectResult.Parent = this.pnlAnalyseResults;
            this.cbObjectResult.SetBounds(0, 30, 400, 20);
            this.cbObjectResult.Enabled = cbAnalyse.Checked;
        }

        /// <summary>
        /// Decides whether a slide is picked by name. An empty identifier list accepts every slide.
        /// Otherwise a slide that already has a non-blank hotspot file is rejected, and any other
        /// slide is accepted when its file name contains a trimmed identifier, compared
        /// case-insensitively. E.g. identifier " ki67" accepts Case_KI67.svs when it has no
        /// hotspots. A blank identifier matches every name, because Contains with an empty string
        /// is true.
        /// </summary>
        private bool SlideToAnalyse(FileInfo slide, string[] identifiers)
        {
            if (identifiers.Length == 0)
                return true;

            if (!HasHotspots(slide))
            {
                foreach (string identifier in identifiers)
                {
                    if (slide.Name.ToLowerInvariant().Contains(identifier.Trim().ToLowerInvariant()))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes every control value into the shared collection as text that OnShow parses back
        /// (decimal numbers, flags as True/False), then returns to the chain editor; with no
        /// collection yet it only navigates.
        /// </summary>
        private void AcceptGoBack()
        {
            if (this.arguments != null) // Rückgabe der Einstellungen
            {
                this.arguments["HotspotWidth"]   = this.nudHotspotWidth.Value.ToString();
                this.arguments["HotspotHeight"]  = this.nudHotspotHeight.Value.ToString();
                this.arguments["HotspotCount"]   = this.nudHotspotCount.Value.ToString(); 
                this.arguments["Quantifier"]     = this.cbQuantifier.Text;
                this.arguments["Identifiers"]    = this.tbIdentifiers.Text;
                this.arguments["Analyse"]        = this.cbAnalyse.Checked.ToString();
                this.arguments["ImageResult"]    = this.cbImageResult.Checked.ToString();
                this.arguments["ObjectResult"]   = this.cbObjectResult.Checked.ToString();
            }

            ShowPlugin("ChainEditor");
        }

        private void OnClientSizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Once a step's collection holds Identifiers, switching the quantifier keeps the stored
        /// text; before that, or without the key, the defaults for the chosen name are applied.
        /// </summary>
        private void OnSelectedIndexChanged(Object sender, EventArgs e)
        {
            WForms.ComboBox comboBox = (WForms.ComboBox)sender;

            if (this.arguments != null && this.arguments.ContainsKey("Identifiers"))           
                this.tbIdentifiers.Text = this.arguments["Identifiers"];
            else
                this.SetDefaultIdentifiers(comboBox.Text);
        }

        /// <summary>
        /// Checking Analyse enables and checks both result boxes, and unchecking disables and
        /// clears them, discarding earlier choices.
        /// </summary>
        private void OnAnalyseCheckedChanged(Object sender, EventArgs e)
        {
            this.cbImageResult.Enabled = this.cbAnalyse.Checked;
            this.cbImageResult.Checked = this.cbAnalyse.Checked;

            this.cbObjectResult.Enabled = this.cbAnalyse.Checked;
            this.cbObjectResult.Checked = this.cbAnalyse.Checked;
        }

        /// <summary>
        /// Only Ki67 has default identifiers; any other name empties the box. The null check covers
        /// the call made while the combo box is being set up.
        /// </summary>
        private void SetDefaultIdentifiers(String quantifier)
        {
            if (this.tbIdentifiers != null)
            {
                if (quantifier == AnalyserManager.Quantifier.Ki67.ToString())
                    this.tbIdentifiers.Text = AnalyserManager.GetDefaultIdentifiers(AnalyserManager.Quantifier.Ki67);
                else
                    this.tbIdentifiers.Text = "";
            }
        }

        /// <summary>
        /// Checks that a hotspot file exists and is valid.
        /// </summary>
        /// <param name="slide">Slide as FileInfo</param>
        /// <returns>true if a valid hotspot file exists</returns>
        private Boolean HasHotspots(FileInfo slide)
        {
            Boolean result = false;

            // The hotspot folder sits beside the slide and is named after its file name plus
            // _Hotspots; for slide a.svs in folder D, the file checked is
            // D/a.svs_Hotspots/hotspots.vmh.
            string rootDir = Path.Combine(slide.Directory.FullName, Path.GetFileName(slide.FullName) + "_Hotspots");
            string filePath = Path.Combine(rootDir, "hotspots.vmh");

            if (File.Exists(filePath))
            {
                // An existing file that is empty or contains only whitespace counts as having no
                // hotspots.
                result = !String.IsNullOrWhiteSpace(File.ReadAllText(filePath));
            }

            return result;
        }

        #endregion
    }
}
