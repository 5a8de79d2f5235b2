/*
 * Provides a processing-step task that asks a DSS service to index each slide by posting the
 * slide's path, with a settings page for the service URL and a token. The constructor builds the
 * toolbar and two text boxes. OnShow loads DssUrl and DssToken from the step's collection and
 * keeps a reference to it, and Accept writes the boxes back into it before returning to the chain
 * editor. Execute runs on a worker thread, builds the request and passes it to Post. Post maps the
 * response status either to success or to an IndexingFailedException, which Execute catches and
 * logs.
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
using System.Net.Http;
using BriraRa.Resources;
using BriraRa.Tools.Logging;
using WForms = System.Windows.Forms;
using System.Net;


namespace BriraRa.VMScanConnect.Tasks
{
    public sealed class DssIndexing : Task
    {
        private BriraRa.Tools.Logging.Logger<DssIndexing> logger;

        #region Label
        /// <summary>
        /// Resource keys for Internals.Strings; Failed is the localized text written to the process
        /// log when indexing throws.
        /// </summary>
        private const string DefaultText = "DssIndexing.DefaultText";
        private const string Success = "DssIndexing.Success";
        private const string Accept = "DssIndexing.Accept";
        private const string Cancel = "DssIndexing.Cancel";
        private const string DssUrlLabel = "DssIndexing.Url";
        private const string DssTokenLabel = "DssIndexing.Token";

        private const string Failed = "DssIndexing.Failed"; 
        #endregion

        #region Fields

        /// <summary>Button 'Accept' (store settings, go to task menu)</summary>
        private SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton tbAccept;

        /// <summary>Button 'Cancel' (go to task menu, no changes)</summary>
        private SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton tbCancel;

        private WForms.Label lblWatermark;

        private WForms.Panel pnlClient;

        /// <summary>
        /// Label of uri of DSS.
        /// </summary>
        private WForms.Label lblDssUrl;

        /// <summary>
        /// Uri of DSS.
        /// </summary>
        private WForms.TextBox tbDssUrl;

        /// <summary>
        /// Label of DSS token.
        /// </summary>
        private WForms.Label lblDssToken;

        /// <summary>
        /// DSS token.
        /// </summary>
        private WForms.TextBox tbDssToken;

        #endregion

        /// <summary>
        /// <para>Contains information about task parameters.</para>
        /// </summary>
        private SharpAccessory.Collections.KeyValueCollection arguments;

        /// <summary>
        /// All controls are built here so that OnShow and AcceptGoBack can use them before any
        /// argument arrives.
        /// </summary>
        public DssIndexing()
        {
            logger = LogManager.Instance().GetLogger<DssIndexing>();
            logger.Info("Initialize ... ");
            this.Icon = EVistaIconSet.LoadIcon(EVistaIcon.Dss, IconSize.Size32x32);
            this.Name = Internals.Strings[DefaultText];

            this.Control.DockPadding.All = (int)(3 * VisualComponent.OptimalScalingFactor);

            #region Button (toolbar)
            this.tbCancel = new SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton();
            this.tbCancel.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.ArrowLeft);
            this.tbCancel.Text = Internals.Strings[DssIndexing.Cancel];
            this.tbCancel.Click += (object sender, EventArgs e) => { this.ShowPlugin("ChainEditor"); };

            this.tbAccept = new SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton();
            this.tbAccept.Image = SharpAccessoryIconSet.LoadIcon(SharpAccessoryIcon.Accept);
            this.tbAccept.Text = Internals.Strings[DssIndexing.Accept];
            this.tbAccept.Click += (object sender, EventArgs e) => {
                this.AcceptGoBack();
            };

            #endregion

            this.pnlClient = new WForms.Panel();
            this.pnlClient.BorderStyle = WForms.BorderStyle.FixedSingle;
            this.pnlClient.BackColor = Color.White;
            this.pnlClient.Dock = WForms.DockStyle.Fill;
            this.pnlClient.Parent = this.Control;
            this.pnlClient.ClientSizeChanged += this.OnClientSizeChanged;

            lblDssUrl = new WForms.Label();
            lblDssUrl.Text = Internals.Strings[DssUrlLabel];
            lblDssUrl.SetBounds(18, 25, 500, 20);
            lblDssUrl.Parent = pnlClient;

            tbDssUrl = new WForms.TextBox();
            tbDssUrl.Parent = pnlClient;
            tbDssUrl.SetBounds(20, 45, 500, 20);

            lblDssToken = new WForms.Label();
            lblDssToken.Text = Internals.Strings[DssTokenLabel];
            lblDssToken.SetBounds(18, 70, 500, 20);
            lblDssToken.Parent = pnlClient;

            tbDssToken = new WForms.TextBox();
            tbDssToken.Parent = pnlClient;
            tbDssToken.SetBounds(20, 90, 500, 20);
            // The token box masks its characters on screen; the text itself is stored into the
            // arguments as typed.
            tbDssToken.PasswordChar = '*';

            this.lblWatermark = new WForms.Label();
            this.lblWatermark.Padding = new WForms.Padding((int)(10 * VisualComponent.OptimalScalingFactor));
            this.lblWatermark.Text = Internals.Strings[DssIndexing.DefaultText];
            this.lblWatermark.Font = new Font("Microsoft Sans Serif", 36);
            this.lblWatermark.TextAlign = ContentAlignment.BottomRight;
            this.lblWatermark.ForeColor = Color.LightGray;
            this.lblWatermark.Dock = WForms.DockStyle.Fill;
            // Added last, the Fill-docked watermark lies beneath the URL and token controls.
            this.lblWatermark.Parent = pnlClient;

            logger.Info("Initializing finsished");
        }

        /// <summary>
        /// <para>Execute all the necessary algorithms for the task. It will be called from a worker thread.</para>
        /// </summary>
        /// <param name="p">Param contains all the necessary task execution parameters; log entries should be append therein as well (if necessray).</param>
        public override void Execute(TaskExecutionParams p)
        {
            // A step with no DssUrl is skipped silently, with neither a log entry nor a request.
            if (!p.Arguments.ContainsKey("DssUrl"))
                return;

            try
            {
                logger.Info("Try to indexing slide " + p.Process.Wsi);

                // The slide path is sent as a single form-encoded field named Path.
                var content = new FormUrlEncodedContent(new[] 
                {
                   new KeyValuePair<string, string>("Path", p.Process.Wsi)
                });

                // The token is appended as an autologin parameter with a leading ampersand, so
                // DssUrl is expected to already carry a query string; e.g. a URL ending in ?x=1
                // with token t becomes ...?x=1&autologin=t.
                var completeDssUri = p.Arguments["DssUrl"] + "&autologin=" + p.Arguments["DssToken"];
                Post(completeDssUri, content);
            }
            catch (Exception ex)
            {
                // Any failure, including transport errors and IndexingFailedException from Post,
                // is logged in detail to the logger. The process log receives only the generic
                // localized Failed text for the slide.
                logger.Error(ex, true);
                p.Process.Log.Append(p.Process.Wsi, p.Name, Log.Error, Internals.Strings[DssIndexing.Failed]);
            }
        }

        public override void EditArguments(ProcessingStep processingStep)
        {
            // Titles the page with the step name and reopens this plugin with the step's
            // collection, which OnShow receives as e.Argument.
            this.Text = processingStep.Name;
            ShowPlugin(this.GetType().FullName, processingStep.Arguments);
        }

        protected override SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton[] GetToolButtons()
        {
            return new SharpAccessory.GenericBusinessClient.VisualComponents.ToolButton[] { this.tbCancel, this.tbAccept };
        }

        protected override void OnShow(ShowEventArgs e)
        {
            base.OnShow(e);

            // Keys absent from the collection leave the text boxes unchanged, so values from a
            // previously shown step can remain visible and be saved by Accept.
            if (e.Argument is KeyValueCollection)
            {
                this.arguments = e.Argument as KeyValueCollection;
                if (this.arguments.ContainsKey("DssUrl"))
                {
                    tbDssUrl.Text = this.arguments["DssUrl"];
                }
                if (this.arguments.ContainsKey("DssToken"))
                {
                    tbDssToken.Text = this.arguments["DssToken"];
                }
            }
        }

        private void OnClientSizeChanged(object sender, EventArgs e)
        {
        }

        private void AcceptGoBack()
        {
            // With no collection received yet, Accept only navigates back.
            if (this.arguments != null) // Rückgabe der Einstellungen
            {
                arguments["DssUrl"] = tbDssUrl.Text;   
                arguments["DssToken"] = tbDssToken.Text;
            }

            ShowPlugin("ChainEditor");
        }

        /// <summary>
        /// Sends one blocking POST with a new HttpClient that is disposed afterwards. Reading
        /// .Result waits on the worker thread, and transport failures surface wrapped in an
        /// AggregateException.
        /// </summary>
        private void Post(String uri, HttpContent content)
        {
            using (var client = new HttpClient())
            {
                var response = client.PostAsync(uri, content).Result;
                string exceptionMessage = null;
                
                // 200 and 204 count as success and are logged; other 2xx codes such as 201 pass
                // with no message and no exception.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                {
                    logger.Info("Indexing was successfully.");
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    exceptionMessage = "No authorization.";
                }
                else if (response.StatusCode == HttpStatusCode.NotImplemented || response.StatusCode == HttpStatusCode.NotFound ||
                    response.StatusCode == HttpStatusCode.BadRequest)
                {
                    exceptionMessage = "Indexing is in DSS not available.";
                }
                else if (response.StatusCode == HttpStatusCode.BadGateway)
                {
                    exceptionMessage = "Can not connect to DSS.";
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    exceptionMessage = "Slide indexing is failed.";
                }
                else if (!response.IsSuccessStatusCode)
                {
                    // Remaining unsuccessful codes get a generic message built from the code and
                    // reason, e.g. 403 Forbidden gives "DSS answered 403 Forbidden.".
                    exceptionMessage = "DSS answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ".";
                }

                // Only an unsuccessful status throws, and its message reaches the logger through
                // Execute's catch.
                if (exceptionMessage != null)
                {
                    throw new IndexingFailedException(exceptionMessage);
                }                
            }
        }
    }
}
