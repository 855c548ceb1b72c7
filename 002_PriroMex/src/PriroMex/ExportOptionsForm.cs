/*
 * A modal dialog that edits a ParameterModel's export settings. The constructor loads the model
 * into the controls. The file-type combo then decides which controls are shown or enabled, and
 * which extension the output path gets. Clicking Export writes the choices back to the model and
 * copies them into the read-only properties, so those properties are only meaningful after an OK
 * result. Coordinate-system choices work differently: they are written to the model as soon as
 * they are clicked or confirmed, so they stay in the model even if the dialog is cancelled.
 * UpdateCoordSysGUI re-derives the coordinate controls and whether Export is enabled after every
 * such change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace PriroMex
{
    public class ExportOptionsForm : Form
    {
        /// <summary>
        /// Owns toolTip1, which is created with this container, so disposing the container disposes
        /// the tooltip.
        /// </summary>
        private IContainer components;
        private Button OKButton;
        private Button CancelDlgButton;
        private Button HelpDlgButton;
        private GroupBox groupBoxFileType;
        private GroupBox groupBoxObjects;
        private RadioButton radioSelectedShapes;
        private RadioButton radioAllShapes;
        private GroupBox groupBoxOutputFile;
        private Label lblFile;
        private TextBox fileBox;
        private Button fileSelectButton;
        private Label lblType;
        private ComboBox comboFileType;
        private CheckBox chExportPushpins;
        private GroupBox groupBoxOptions;
        private TrackBar trackBarAlpha;
        private Label lblAlpha;
        private Label lblAlphaIndicator;
        private CheckBox chHTMLFragment;
        private TextBox boxGoogleID;
        private Label lblGoogleID;
        private ComboBox comboBoxOpenClosed;
        private Label lblOpenClosed;
        private GroupBox groupBoxCoordSys;
        private TextBox boxCoordSys;
        private RadioButton radioGeographic;
        private Label lblSystem;
        private RadioButton radioPRJ;
        private RadioButton radioPredefined;
        private RadioButton radioUTM;
        private Button buttonCoordSys;
        private ToolTip toolTip1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The order of comboFileType's items must match ExportType, because every
        /// handler casts SelectedIndex straight to ExportType. Likewise, index 1 of
        /// comboBoxOpenClosed is taken to mean closed.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportOptionsForm));
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelDlgButton = new System.Windows.Forms.Button();
            this.HelpDlgButton = new System.Windows.Forms.Button();
            this.groupBoxFileType = new System.Windows.Forms.GroupBox();
            this.chHTMLFragment = new System.Windows.Forms.CheckBox();
            this.comboFileType = new System.Windows.Forms.ComboBox();
            this.lblType = new System.Windows.Forms.Label();
            this.groupBoxObjects = new System.Windows.Forms.GroupBox();
            this.radioSelectedShapes = new System.Windows.Forms.RadioButton();
            this.radioAllShapes = new System.Windows.Forms.RadioButton();
            this.chExportPushpins = new System.Windows.Forms.CheckBox();
            this.groupBoxOutputFile = new System.Windows.Forms.GroupBox();
            this.boxGoogleID = new System.Windows.Forms.TextBox();
            this.lblGoogleID = new System.Windows.Forms.Label();
            this.fileSelectButton = new System.Windows.Forms.Button();
            this.fileBox = new System.Windows.Forms.TextBox();
            this.lblFile = new System.Windows.Forms.Label();
            this.groupBoxOptions = new System.Windows.Forms.GroupBox();
            this.comboBoxOpenClosed = new System.Windows.Forms.ComboBox();
            this.lblOpenClosed = new System.Windows.Forms.Label();
            this.lblAlphaIndicator = new System.Windows.Forms.Label();
            this.trackBarAlpha = new System.Windows.Forms.TrackBar();
            this.lblAlpha = new System.Windows.Forms.Label();
            this.groupBoxCoordSys = new System.Windows.Forms.GroupBox();
            this.buttonCoordSys = new System.Windows.Forms.Button();
            this.radioPRJ = new System.Windows.Forms.RadioButton();
            this.radioPredefined = new System.Windows.Forms.RadioButton();
            this.radioUTM = new System.Windows.Forms.RadioButton();
            this.radioGeographic = new System.Windows.Forms.RadioButton();
            this.lblSystem = new System.Windows.Forms.Label();
            this.boxCoordSys = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxFileType.SuspendLayout();
            this.groupBoxObjects.SuspendLayout();
            this.groupBoxOutputFile.SuspendLayout();
            this.groupBoxOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarAlpha)).BeginInit();
            this.groupBoxCoordSys.SuspendLayout();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Location = new System.Drawing.Point(43, 469);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(78, 27);
            this.OKButton.TabIndex = 16;
            this.OKButton.Text = "E&xport";
            this.toolTip1.SetToolTip(this.OKButton, "Start the export process");
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // CancelDlgButton
            // 
            this.CancelDlgButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelDlgButton.Location = new System.Drawing.Point(178, 469);
            this.CancelDlgButton.Name = "CancelDlgButton";
            this.CancelDlgButton.Size = new System.Drawing.Size(78, 27);
            this.CancelDlgButton.TabIndex = 17;
            this.CancelDlgButton.Text = "C&ancel";
            this.toolTip1.SetToolTip(this.CancelDlgButton, "Cancel the export operation");
            this.CancelDlgButton.UseVisualStyleBackColor = true;
            // 
            // HelpDlgButton
            // 
            this.HelpDlgButton.Location = new System.Drawing.Point(313, 469);
            this.HelpDlgButton.Name = "HelpDlgButton";
            this.HelpDlgButton.Size = new System.Drawing.Size(78, 27);
            this.HelpDlgButton.TabIndex = 18;
            this.HelpDlgButton.Text = "&Help";
            this.HelpDlgButton.UseVisualStyleBackColor = true;
            this.HelpDlgButton.Click += new System.EventHandler(this.HelpDlgButton_Click);
            // 
            // groupBoxFileType
            // 
            this.groupBoxFileType.Controls.Add(this.chHTMLFragment);
            this.groupBoxFileType.Controls.Add(this.comboFileType);
            this.groupBoxFileType.Controls.Add(this.lblType);
            this.groupBoxFileType.Location = new System.Drawing.Point(11, 11);
            this.groupBoxFileType.Name = "groupBoxFileType";
            this.groupBoxFileType.Size = new System.Drawing.Size(413, 56);
            this.groupBoxFileType.TabIndex = 3;
            this.groupBoxFileType.TabStop = false;
            this.groupBoxFileType.Text = "File Type";
            // 
            // chHTMLFragment
            // 
            this.chHTMLFragment.AutoSize = true;
            this.chHTMLFragment.Location = new System.Drawing.Point(234, 23);
            this.chHTMLFragment.Name = "chHTMLFragment";
            this.chHTMLFragment.Size = new System.Drawing.Size(161, 17);
            this.chHTMLFragment.TabIndex = 2;
            this.chHTMLFragment.Text = "Only write a HTML Fragment";
            this.toolTip1.SetToolTip(this.chHTMLFragment, "Select this if you only want a HTML fragment and not a complete HTML page");
            this.chHTMLFragment.UseVisualStyleBackColor = true;
            // 
            // comboFileType
            // 
            this.comboFileType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFileType.FormattingEnabled = true;
            this.comboFileType.Items.AddRange(new object[] {
            "GML File",
            "KML File",
            "Bing Maps Web Page",
            "Google Maps Web Page",
            "ESRI SHP File",
            "MapInfo MIF File",
            "Excel Pushpin Workbook"});
            this.comboFileType.Location = new System.Drawing.Point(59, 23);
            this.comboFileType.Name = "comboFileType";
            this.comboFileType.Size = new System.Drawing.Size(151, 21);
            this.comboFileType.TabIndex = 1;
            this.toolTip1.SetToolTip(this.comboFileType, "Select the required output format");
            this.comboFileType.SelectedIndexChanged += new System.EventHandler(this.comboFileType_SelectedIndexChanged);
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(13, 23);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(34, 13);
            this.lblType.TabIndex = 0;
            this.lblType.Text = "Type:";
            // 
            // groupBoxObjects
            // 
            this.groupBoxObjects.Controls.Add(this.radioSelectedShapes);
            this.groupBoxObjects.Controls.Add(this.radioAllShapes);
            this.groupBoxObjects.Controls.Add(this.chExportPushpins);
            this.groupBoxObjects.Location = new System.Drawing.Point(11, 182);
            this.groupBoxObjects.Name = "groupBoxObjects";
            this.groupBoxObjects.Size = new System.Drawing.Size(165, 119);
            this.groupBoxObjects.TabIndex = 4;
            this.groupBoxObjects.TabStop = false;
            this.groupBoxObjects.Text = "Objects to Export";
            // 
            // radioSelectedShapes
            // 
            this.radioSelectedShapes.AutoSize = true;
            this.radioSelectedShapes.Location = new System.Drawing.Point(19, 42);
            this.radioSelectedShapes.Name = "radioSelectedShapes";
            this.radioSelectedShapes.Size = new System.Drawing.Size(130, 17);
            this.radioSelectedShapes.TabIndex = 7;
            this.radioSelectedShapes.TabStop = true;
            this.radioSelectedShapes.Text = "Selected Shapes Only";
            this.toolTip1.SetToolTip(this.radioSelectedShapes, "Only the currently selected shapes will be written");
            this.radioSelectedShapes.UseVisualStyleBackColor = true;
            this.radioSelectedShapes.CheckedChanged += new System.EventHandler(this.radioSelectedShapes_CheckedChanged);
            // 
            // radioAllShapes
            // 
            this.radioAllShapes.AutoSize = true;
            this.radioAllShapes.Location = new System.Drawing.Point(19, 22);
            this.radioAllShapes.Name = "radioAllShapes";
            this.radioAllShapes.Size = new System.Drawing.Size(75, 17);
            this.radioAllShapes.TabIndex = 6;
            this.radioAllShapes.TabStop = true;
            this.radioAllShapes.Text = "All Shapes";
            this.toolTip1.SetToolTip(this.radioAllShapes, "All polylines and polygons will be written as shapes");
            this.radioAllShapes.UseVisualStyleBackColor = true;
            this.radioAllShapes.CheckedChanged += new System.EventHandler(this.radioAllShapes_CheckedChanged);
            // 
            // chExportPushpins
            // 
            this.chExportPushpins.AutoSize = true;
            this.chExportPushpins.Location = new System.Drawing.Point(19, 65);
            this.chExportPushpins.Name = "chExportPushpins";
            this.chExportPushpins.Size = new System.Drawing.Size(83, 17);
            this.chExportPushpins.TabIndex = 8;
            this.chExportPushpins.Text = "All Pushpins";
            this.toolTip1.SetToolTip(this.chExportPushpins, "Write the pushpins as well as the shapes");
            this.chExportPushpins.UseVisualStyleBackColor = true;
            // 
            // groupBoxOutputFile
            // 
            this.groupBoxOutputFile.Controls.Add(this.boxGoogleID);
            this.groupBoxOutputFile.Controls.Add(this.lblGoogleID);
            this.groupBoxOutputFile.Controls.Add(this.fileSelectButton);
            this.groupBoxOutputFile.Controls.Add(this.fileBox);
            this.groupBoxOutputFile.Controls.Add(this.lblFile);
            this.groupBoxOutputFile.Location = new System.Drawing.Point(11, 77);
            this.groupBoxOutputFile.Name = "groupBoxOutputFile";
            this.groupBoxOutputFile.Size = new System.Drawing.Size(413, 89);
            this.groupBoxOutputFile.TabIndex = 5;
            this.groupBoxOutputFile.TabStop = false;
            this.groupBoxOutputFile.Text = "Output File";
            // 
            // boxGoogleID
            // 
            this.boxGoogleID.Location = new System.Drawing.Point(125, 56);
            this.boxGoogleID.Name = "boxGoogleID";
            this.boxGoogleID.Size = new System.Drawing.Size(279, 20);
            this.boxGoogleID.TabIndex = 5;
            this.toolTip1.SetToolTip(this.boxGoogleID, "Enter the text that will be entered as the Google API identifier");
            // 
            // lblGoogleID
            // 
            this.lblGoogleID.AutoSize = true;
            this.lblGoogleID.Location = new System.Drawing.Point(12, 59);
            this.lblGoogleID.Name = "lblGoogleID";
            this.lblGoogleID.Size = new System.Drawing.Size(107, 13);
            this.lblGoogleID.TabIndex = 3;
            this.lblGoogleID.Text = "Google API Identifier:";
            // 
            // fileSelectButton
            // 
            this.fileSelectButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fileSelectButton.Location = new System.Drawing.Point(379, 21);
            this.fileSelectButton.Name = "fileSelectButton";
            this.fileSelectButton.Size = new System.Drawing.Size(25, 20);
            this.fileSelectButton.TabIndex = 4;
            this.fileSelectButton.Text = "...";
            this.toolTip1.SetToolTip(this.fileSelectButton, "Browse for the output file");
            this.fileSelectButton.UseVisualStyleBackColor = true;
            this.fileSelectButton.Click += new System.EventHandler(this.fileSelectButton_Click);
            // 
            // fileBox
            // 
            this.fileBox.Location = new System.Drawing.Point(77, 21);
            this.fileBox.Name = "fileBox";
            this.fileBox.Size = new System.Drawing.Size(295, 20);
            this.fileBox.TabIndex = 3;
            this.toolTip1.SetToolTip(this.fileBox, "The output file and full path");
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(12, 24);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(61, 13);
            this.lblFile.TabIndex = 0;
            this.lblFile.Text = "Output File:";
            // 
            // groupBoxOptions
            // 
            this.groupBoxOptions.Controls.Add(this.comboBoxOpenClosed);
            this.groupBoxOptions.Controls.Add(this.lblOpenClosed);
            this.groupBoxOptions.Controls.Add(this.lblAlphaIndicator);
            this.groupBoxOptions.Controls.Add(this.trackBarAlpha);
            this.groupBoxOptions.Controls.Add(this.lblAlpha);
            this.groupBoxOptions.Location = new System.Drawing.Point(192, 182);
            this.groupBoxOptions.Name = "groupBoxOptions";
            this.groupBoxOptions.Size = new System.Drawing.Size(231, 119);
            this.groupBoxOptions.TabIndex = 6;
            this.groupBoxOptions.TabStop = false;
            this.groupBoxOptions.Text = "Options";
            // 
            // comboBoxOpenClosed
            // 
            this.comboBoxOpenClosed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOpenClosed.FormattingEnabled = true;
            this.comboBoxOpenClosed.Items.AddRange(new object[] {
            "Open (lines)",
            "Closed (polygons)"});
            this.comboBoxOpenClosed.Location = new System.Drawing.Point(99, 88);
            this.comboBoxOpenClosed.Name = "comboBoxOpenClosed";
            this.comboBoxOpenClosed.Size = new System.Drawing.Size(120, 21);
            this.comboBoxOpenClosed.TabIndex = 10;
            this.toolTip1.SetToolTip(this.comboBoxOpenClosed, "Should the shapes be saved as closed polygons or open polylines?");
            this.comboBoxOpenClosed.SelectedIndexChanged += new System.EventHandler(this.comboBoxOpenClosed_SelectedIndexChanged);
            // 
            // lblOpenClosed
            // 
            this.lblOpenClosed.AutoSize = true;
            this.lblOpenClosed.Location = new System.Drawing.Point(13, 91);
            this.lblOpenClosed.Name = "lblOpenClosed";
            this.lblOpenClosed.Size = new System.Drawing.Size(76, 13);
            this.lblOpenClosed.TabIndex = 10;
            this.lblOpenClosed.Text = "All shapes are:";
            // 
            // lblAlphaIndicator
            // 
            this.lblAlphaIndicator.AutoSize = true;
            this.lblAlphaIndicator.Location = new System.Drawing.Point(186, 25);
            this.lblAlphaIndicator.Name = "lblAlphaIndicator";
            this.lblAlphaIndicator.Size = new System.Drawing.Size(33, 13);
            this.lblAlphaIndicator.TabIndex = 2;
            this.lblAlphaIndicator.Text = "100%";
            // 
            // trackBarAlpha
            // 
            this.trackBarAlpha.LargeChange = 20;
            this.trackBarAlpha.Location = new System.Drawing.Point(8, 42);
            this.trackBarAlpha.Maximum = 100;
            this.trackBarAlpha.Name = "trackBarAlpha";
            this.trackBarAlpha.Size = new System.Drawing.Size(219, 45);
            this.trackBarAlpha.TabIndex = 9;
            this.trackBarAlpha.TickFrequency = 10;
            this.toolTip1.SetToolTip(this.trackBarAlpha, "Set the opacity of the shapes. 0% indicates completely transparent; 100% indicate" +
        "s completely opaque.");
            this.trackBarAlpha.Scroll += new System.EventHandler(this.trackBarAlpha_Scroll);
            // 
            // lblAlpha
            // 
            this.lblAlpha.AutoSize = true;
            this.lblAlpha.Location = new System.Drawing.Point(12, 24);
            this.lblAlpha.Name = "lblAlpha";
            this.lblAlpha.Size = new System.Drawing.Size(93, 13);
            this.lblAlpha.TabIndex = 0;
            this.lblAlpha.Text = "Alpha (% Opacity):";
            // 
            // groupBoxCoordSys
            // 
            this.groupBoxCoordSys.Controls.Add(this.buttonCoordSys);
            this.groupBoxCoordSys.Controls.Add(this.radioPRJ);
            this.groupBoxCoordSys.Controls.Add(this.radioPredefined);
            this.groupBoxCoordSys.Controls.Add(this.radioUTM);
            this.groupBoxCoordSys.Controls.Add(this.radioGeographic);
            this.groupBoxCoordSys.Controls.Add(this.lblSystem);
            this.groupBoxCoordSys.Controls.Add(this.boxCoordSys);
            this.groupBoxCoordSys.Location = new System.Drawing.Point(16, 317);
            this.groupBoxCoordSys.Name = "groupBoxCoordSys";
            this.groupBoxCoordSys.Size = new System.Drawing.Size(402, 140);
            this.groupBoxCoordSys.TabIndex = 14;
            this.groupBoxCoordSys.TabStop = false;
            this.groupBoxCoordSys.Text = "Coordinate System";
            // 
            // buttonCoordSys
            // 
            this.buttonCoordSys.Location = new System.Drawing.Point(275, 88);
            this.buttonCoordSys.Name = "buttonCoordSys";
            this.buttonCoordSys.Size = new System.Drawing.Size(92, 28);
            this.buttonCoordSys.TabIndex = 15;
            this.buttonCoordSys.Text = "Select System";
            this.toolTip1.SetToolTip(this.buttonCoordSys, "Specify specific information");
            this.buttonCoordSys.UseVisualStyleBackColor = true;
            this.buttonCoordSys.Click += new System.EventHandler(this.buttonCoordSys_Click);
            // 
            // radioPRJ
            // 
            this.radioPRJ.AutoSize = true;
            this.radioPRJ.Location = new System.Drawing.Point(18, 112);
            this.radioPRJ.Name = "radioPRJ";
            this.radioPRJ.Size = new System.Drawing.Size(102, 17);
            this.radioPRJ.TabIndex = 14;
            this.radioPRJ.TabStop = true;
            this.radioPRJ.Text = "External PRJ file";
            this.toolTip1.SetToolTip(this.radioPRJ, "Use the coordinate system defined in an external ESRI PRJ file.");
            this.radioPRJ.UseVisualStyleBackColor = true;
            this.radioPRJ.Click += new System.EventHandler(this.radioPRJ_Click);
            // 
            // radioPredefined
            // 
            this.radioPredefined.AutoSize = true;
            this.radioPredefined.Location = new System.Drawing.Point(18, 91);
            this.radioPredefined.Name = "radioPredefined";
            this.radioPredefined.Size = new System.Drawing.Size(167, 17);
            this.radioPredefined.TabIndex = 13;
            this.radioPredefined.TabStop = true;
            this.radioPredefined.Text = "Predefined Coordinate System";
            this.toolTip1.SetToolTip(this.radioPredefined, "One of the predefined coordinate systems");
            this.radioPredefined.UseVisualStyleBackColor = true;
            this.radioPredefined.Click += new System.EventHandler(this.radioPredefined_Click);
            // 
            // radioUTM
            // 
            this.radioUTM.AutoSize = true;
            this.radioUTM.Location = new System.Drawing.Point(18, 71);
            this.radioUTM.Name = "radioUTM";
            this.radioUTM.Size = new System.Drawing.Size(203, 17);
            this.radioUTM.TabIndex = 12;
            this.radioUTM.TabStop = true;
            this.radioUTM.Text = "UTM (Universal Transverse Mercator)";
            this.toolTip1.SetToolTip(this.radioUTM, "Universal Transverse Mercator");
            this.radioUTM.UseVisualStyleBackColor = true;
            this.radioUTM.Click += new System.EventHandler(this.radioUTM_Click);
            // 
            // radioGeographic
            // 
            this.radioGeographic.AutoSize = true;
            this.radioGeographic.Location = new System.Drawing.Point(19, 50);
            this.radioGeographic.Name = "radioGeographic";
            this.radioGeographic.Size = new System.Drawing.Size(345, 17);
            this.radioGeographic.TabIndex = 11;
            this.radioGeographic.TabStop = true;
            this.radioGeographic.Text = "Geographic Coordinates on the WGS84 Datum (MapPoint standard)";
            this.toolTip1.SetToolTip(this.radioGeographic, "Decimal longitude, latitude coordinates using the WGS84 datum - ie. the same as M" +
        "apPoint, Google, and Bing Maps");
            this.radioGeographic.UseVisualStyleBackColor = true;
            this.radioGeographic.Click += new System.EventHandler(this.radioGeographic_Click);
            // 
            // lblSystem
            // 
            this.lblSystem.AutoSize = true;
            this.lblSystem.Location = new System.Drawing.Point(9, 22);
            this.lblSystem.Name = "lblSystem";
            this.lblSystem.Size = new System.Drawing.Size(44, 13);
            this.lblSystem.TabIndex = 1;
            this.lblSystem.Text = "System:";
            // 
            // boxCoordSys
            // 
            this.boxCoordSys.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.boxCoordSys.Location = new System.Drawing.Point(62, 21);
            this.boxCoordSys.Name = "boxCoordSys";
            this.boxCoordSys.ReadOnly = true;
            this.boxCoordSys.Size = new System.Drawing.Size(322, 20);
            this.boxCoordSys.TabIndex = 0;
            this.toolTip1.SetToolTip(this.boxCoordSys, "The is the currently selected output coordinate system");
            // 
            // ExportOptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(435, 512);
            this.ControlBox = false;
            this.Controls.Add(this.groupBoxCoordSys);
            this.Controls.Add(this.groupBoxOptions);
            this.Controls.Add(this.groupBoxOutputFile);
            this.Controls.Add(this.groupBoxObjects);
            this.Controls.Add(this.groupBoxFileType);
            this.Controls.Add(this.HelpDlgButton);
            this.Controls.Add(this.CancelDlgButton);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportOptionsForm";
            this.Text = "PriroMex: Export Options";
            this.groupBoxFileType.ResumeLayout(false);
            this.groupBoxFileType.PerformLayout();
            this.groupBoxObjects.ResumeLayout(false);
            this.groupBoxObjects.PerformLayout();
            this.groupBoxOutputFile.ResumeLayout(false);
            this.groupBoxOutputFile.PerformLayout();
            this.groupBoxOptions.ResumeLayout(false);
            this.groupBoxOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarAlpha)).EndInit();
            this.groupBoxCoordSys.ResumeLayout(false);
            this.groupBoxCoordSys.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The shared settings object. It is read in the constructor, written by OKButton_Click,
        /// and written immediately by the coordinate-system handlers.
        /// </summary>
        private ParameterModel myPM;
        /// <summary>
        /// This and the other backing fields below are set only in OKButton_Click; until then they
        /// hold their default values.
        /// </summary>
        private string _sFilename;
        internal string FileName
        {
            get { return _sFilename; }
        }
        private ExportType _nTypeIndex;
        internal ExportType TypeIndex
        {
            get { return _nTypeIndex; }
        }
        private bool _bExportPushpins;
        internal bool ExportPushpins
        {
            get { return _bExportPushpins; }
        }
        private bool _bExportAllShapes;
        public Boolean ExportAllShapes
        {
            get { return _bExportAllShapes; }
        }
        private bool _bExportHTMLFragment;
        public Boolean ExportHTMLFragment
        {
            get { return _bExportHTMLFragment; }
        }
        private string _sGoogleID;
        public string GoogleID
        {
            get { return _sGoogleID; }
        }
        /// <summary>
        /// Unlike its siblings, this field is live state: the constructor and
        /// comboBoxOpenClosed_SelectedIndexChanged set it, and OKButton_Click copies it into the
        /// model.
        /// </summary>
        private bool _bCloseAllShapes;
        public bool CloseAllShapes
        {
            get { return _bCloseAllShapes; }
        }

        /// <summary>
        /// The order matters: InitializeComponent hooks the change handlers first, so the
        /// assignments below raise them and they adjust the controls as a side effect.
        /// </summary>
        public ExportOptionsForm(ParameterModel p)
        {
            InitializeComponent();
            myPM = p;
            fileBox.Text = myPM.DefaultExportFile;
            // Any stored index at or above UpperLimit falls back to 0, the first item (GML). The
            // combo starts at -1, so this assignment always raises
            // comboFileType_SelectedIndexChanged, which rewrites fileBox's extension to match the
            // type and runs UpdateCoordSysGUI.
            comboFileType.SelectedIndex = myPM.ExportExtensionIndex < ExportType.UpperLimit ? (int)myPM.ExportExtensionIndex : 0;
            chExportPushpins.Checked = myPM.ExportPushpins;
            // Setting these two radios raises their CheckedChanged handlers, which set
            // chExportPushpins.Visible.
            radioAllShapes.Checked = myPM.ExportAllShapes;
            radioSelectedShapes.Checked = !myPM.ExportAllShapes;

            // ExportAlpha is stored as a fraction and the slider runs 0 to 100, so 0.35 shows as
            // 35; it is rounded, so 0.29 (28.999... in floating point) shows as 29.
            trackBarAlpha.Value = (int)Math.Round(myPM.ExportAlpha*100.0);
            // The label is set here because trackBarAlpha_Scroll only runs on user scrolling, not
            // when Value is assigned.
            lblAlphaIndicator.Text = Convert.ToString(trackBarAlpha.Value) + "%";

            chHTMLFragment.Checked = myPM.ExportHTMLFragment;
            boxGoogleID.Text = myPM.GoogleAPI_ID;
            _bCloseAllShapes = myPM.ExportCloseAllShapes;
            // Raises comboBoxOpenClosed_SelectedIndexChanged, which sets _bCloseAllShapes again to
            // the same value.
            comboBoxOpenClosed.SelectedIndex = _bCloseAllShapes ? 1 : 0;
            // This repeats the visibility rule of comboFileType_SelectedIndexChanged: the alpha
            // slider is hidden for GML, MIF, SHP and Excel pushpin output.
            ExportType filetype = (ExportType)comboFileType.SelectedIndex;
            Boolean bVisible;
            switch (filetype)
            {
                case ExportType.GML:
                case ExportType.MIF:
                case ExportType.SHP:
                case ExportType.ExcelPushpin:
                    bVisible = false;
                    break;
                default:
                    bVisible = true;
                    break;
            }

            trackBarAlpha.Visible = bVisible;
            lblAlpha.Visible = bVisible;
            lblAlphaIndicator.Visible = bVisible;

            // These tests read the model's stored type rather than filetype, so they can differ
            // from the combo when the stored index was clamped to 0.
            lblGoogleID.Visible = myPM.ExportExtensionIndex == ExportType.GoogleMaps;
            boxGoogleID.Visible = myPM.ExportExtensionIndex == ExportType.GoogleMaps;
            chHTMLFragment.Visible = myPM.ExportExtensionIndex == ExportType.VirtualEarth || myPM.ExportExtensionIndex == ExportType.GoogleMaps;
            chExportPushpins.Visible = radioAllShapes.Checked && myPM.ExportExtensionIndex != ExportType.ExcelPushpin;
            groupBoxOutputFile.Enabled = (filetype != ExportType.ExcelPushpin);
            groupBoxOptions.Enabled = (filetype != ExportType.ExcelPushpin);
            // Setting Checked does not raise the Click handlers, so these lines leave
            // CoordSystemTypeToUse in the model as it is.
            radioGeographic.Checked = myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.GeographicWGS84;
            radioUTM.Checked = myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.UTM;
            radioPredefined.Checked = myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.Predefined;
            radioPRJ.Checked = myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.PRJ;

            // Run last so that the coordinate radios, the button label and the Export button all
            // agree with the chosen file type. For any type but MIF or SHP, this forces the model
            // to geographic WGS84.
            UpdateCoordSysGUI();
            return;
        }

        /// <summary>
        /// The button's DialogResult is OK, so the form closes after this handler returns. The
        /// slider value is scaled back to a fraction, so 35 becomes 0.35.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            myPM.DefaultExportFile = fileBox.Text;
            myPM.ExportExtensionIndex = (ExportType)comboFileType.SelectedIndex;
            myPM.ExportPushpins = chExportPushpins.Checked;
            myPM.ExportAllShapes = radioAllShapes.Checked;
            myPM.ExportAlpha = trackBarAlpha.Value * .01;
            myPM.ExportHTMLFragment = chHTMLFragment.Checked;
            myPM.GoogleAPI_ID = boxGoogleID.Text;
            myPM.ExportCloseAllShapes = _bCloseAllShapes;

            // The public properties are read back from the model so they match exactly what was
            // stored.
            _sFilename = fileBox.Text;
            _nTypeIndex = myPM.ExportExtensionIndex;
            _bExportPushpins = myPM.ExportPushpins;
            _bExportAllShapes = myPM.ExportAllShapes;
            _bExportHTMLFragment = myPM.ExportHTMLFragment;
            _sGoogleID = myPM.GoogleAPI_ID;
            _bCloseAllShapes = myPM.ExportCloseAllShapes;
        }

        /// <summary>
        /// Looks up a HelpFile value under the current user's registry key. If the key or the value
        /// is missing or empty, nothing is shown.
        /// </summary>
        private void HelpDlgButton_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.RegistryKey keyCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixtetec\PriroMex");
            if (keyCU != null)
            {
                string sHelpFile = keyCU.GetValue("HelpFile") as string;
                if (!string.IsNullOrEmpty(sHelpFile))
                    Help.ShowHelp(this, sHelpFile);
                keyCU.Close();
            }
        }

        /// <summary>
        /// The filter follows the selected type; Excel pushpin output, having no case of its own,
        /// gets only "All files". An existing path pre-fills the dialog, otherwise it starts in the
        /// model's default directory. Cancelling leaves fileBox unchanged.
        /// </summary>
        private void fileSelectButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            if (comboFileType.SelectedIndex == (int)ExportType.GML)
                saveDialog.Filter = "GML Files (*.gml)|*.gml|All files (*.*)|*.*";
            else if (comboFileType.SelectedIndex == (int)ExportType.KML)
                saveDialog.Filter = "KML Files (*.kml)|*.kml|All files (*.*)|*.*";
            else if (comboFileType.SelectedIndex == (int)ExportType.VirtualEarth || comboFileType.SelectedIndex == (int)ExportType.GoogleMaps)
                saveDialog.Filter = "HTML Files (*.html)|*.html|All files (*.*)|*.*";
            else if (comboFileType.SelectedIndex == (int)ExportType.SHP)
                saveDialog.Filter = "ESRI SHP Files (*.shp)|*.shp|All files (*.*)|*.*";
            else if (comboFileType.SelectedIndex == (int)ExportType.MIF)
                saveDialog.Filter = "MapInfo MIF Files (*.mif)|*.mif|All files (*.*)|*.*";
            else
                saveDialog.Filter = "All files (*.*)|*.*";

            saveDialog.OverwritePrompt = true;
            saveDialog.Title = "Select the Export File to Write";
            saveDialog.FilterIndex = 0;
            if (fileBox.Text.Length > 0)
            {
                saveDialog.FileName = fileBox.Text;
            }
            else
            {
                saveDialog.InitialDirectory = myPM.DefaultDirectory;
            }

            DialogResult result = saveDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                fileBox.Text = saveDialog.FileName;
            }
            return;
        }

        /// <summary>
        /// Runs on user changes and also when the constructor assigns SelectedIndex.
        /// </summary>
        private void comboFileType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ExportType index = (ExportType)comboFileType.SelectedIndex;
            Boolean bVisible;
            switch (index)
            {
                case ExportType.GML:
                case ExportType.MIF:
                case ExportType.SHP:
                case ExportType.ExcelPushpin:
                    bVisible = false;
                    break;
                default:
                    bVisible = true;
                    break;
            }

            trackBarAlpha.Visible = bVisible;
            lblAlpha.Visible = bVisible;
            lblAlphaIndicator.Visible = bVisible;
            lblGoogleID.Visible = index == ExportType.GoogleMaps;
            boxGoogleID.Visible = index == ExportType.GoogleMaps;
            chHTMLFragment.Visible = index == ExportType.VirtualEarth || index == ExportType.GoogleMaps;
            groupBoxOutputFile.Enabled = (index != ExportType.ExcelPushpin);
            groupBoxOptions.Enabled = (index != ExportType.ExcelPushpin);
            chExportPushpins.Visible = radioAllShapes.Checked && index != ExportType.ExcelPushpin;
            // Only the extension is swapped, so C:\maps\out.kml becomes C:\maps\out.gml. Bing,
            // Google and Excel pushpin all fall into the last branch and get .html.
            if (index == ExportType.GML)
                fileBox.Text = System.IO.Path.ChangeExtension(fileBox.Text, ".gml");
            else if (index == ExportType.KML)
                fileBox.Text = System.IO.Path.ChangeExtension(fileBox.Text, ".kml");
            else if (index == ExportType.MIF)
                fileBox.Text = System.IO.Path.ChangeExtension(fileBox.Text, ".mif");
            else if (index == ExportType.SHP)
                fileBox.Text = System.IO.Path.ChangeExtension(fileBox.Text, ".shp");
            else
                fileBox.Text = System.IO.Path.ChangeExtension(fileBox.Text, ".html");
            // Needed because only MIF and SHP allow a projected system; switching to any other
            // type resets the model to geographic.
            UpdateCoordSysGUI();
            return;
        }

        /// <summary>
        /// Index 1 is "Closed (polygons)"; index 0, or no selection, means open lines.
        /// </summary>
        private void comboBoxOpenClosed_SelectedIndexChanged(object sender, EventArgs e)
        {
            _bCloseAllShapes = (comboBoxOpenClosed.SelectedIndex == 1);
        }

        /// <summary>
        /// Only the label tracks the slider; the value is read once, in OKButton_Click.
        /// </summary>
        private void trackBarAlpha_Scroll(object sender, EventArgs e)
        {
            lblAlphaIndicator.Text = Convert.ToString(trackBarAlpha.Value) + "%";
            return;
        }

        /// <summary>
        /// Toggling one radio in the group raises CheckedChanged on both, so this handler and the
        /// one below share the same test. Each reads radioAllShapes directly, whichever button was
        /// the sender.
        /// </summary>
        private void radioAllShapes_CheckedChanged(object sender, EventArgs e)
        {
            ExportType index = (ExportType)comboFileType.SelectedIndex;
            chExportPushpins.Visible = radioAllShapes.Checked && index != ExportType.ExcelPushpin;
            return;
        }

        private void radioSelectedShapes_CheckedChanged(object sender, EventArgs e)
        {
            ExportType index = (ExportType)comboFileType.SelectedIndex;
            chExportPushpins.Visible = radioAllShapes.Checked && index != ExportType.ExcelPushpin;
            return;
        }

        /// <summary>
        /// Only MIF and SHP enable the UTM, predefined and PRJ choices. For PRJ, Export stays
        /// disabled until the model reports PRJValid, so the user cannot export with an unreadable
        /// projection. Geographic needs no settings, so the button is disabled and relabelled
        /// "Change".
        /// </summary>
        private void UpdateCoordSysGUI()
        {
            ExportType filetype = (ExportType)comboFileType.SelectedIndex;
            if (filetype == ExportType.MIF || filetype == ExportType.SHP)
            {
                radioUTM.Enabled = true;
                radioPredefined.Enabled = true;
                radioPRJ.Enabled = true;
                buttonCoordSys.Enabled = true;
                if (myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.Predefined)
                {
                    buttonCoordSys.Text = "Select System";
                    OKButton.Enabled = true;
                }
                else if (myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.UTM)
                {
                    buttonCoordSys.Text = "Select Zone";
                    OKButton.Enabled = true;
                }
                else if (myPM.CoordSystemTypeToUse == ParameterModel.CoordSysTypeEnum.PRJ)
                {
                    buttonCoordSys.Text = "Select PRJ File";
                    OKButton.Enabled = myPM.PRJValid;
                }
                else
                {
                    buttonCoordSys.Enabled = false;
                    buttonCoordSys.Text = "Change";
                    OKButton.Enabled = true;
                }
            }
            else
            {
                // This writes to the model, so going from SHP with UTM to KML and back to SHP
                // leaves geographic selected. The stored zone, hemisphere and datum are not
                // cleared.
                myPM.CoordSystemTypeToUse = ParameterModel.CoordSysTypeEnum.GeographicWGS84;
                radioGeographic.Checked = true;
                radioUTM.Enabled = false;
                radioPredefined.Enabled = false;
                radioPRJ.Enabled = false;
                buttonCoordSys.Enabled = false;
                buttonCoordSys.Text = "Change";
                OKButton.Enabled = true;
            }
            // The label comes from the model, so it reflects whatever the branches above just
            // stored.
            boxCoordSys.Text = myPM.CoordSystemLabel;  
        }

        /// <summary>
        /// Opens the sub-dialog that matches the checked radio. The model changes only when that
        /// dialog returns OK. Afterwards the GUI is refreshed, so a failed PRJ load keeps Export
        /// disabled through PRJValid.
        /// </summary>
        private void buttonCoordSys_Click(object sender, EventArgs e)
        {
            if (radioUTM.Checked)
            {
                UTMCoordForm utmDialog = new UTMCoordForm();
                utmDialog.SetUTMParams(myPM.UTMZone, myPM.UTMHemisphere, myPM.UTMDatum);
                if (utmDialog.ShowDialog() == DialogResult.OK)
                {
                    myPM.UTMZone = utmDialog.UTMZone;
                    myPM.UTMHemisphere = utmDialog.Hemisphere;
                    myPM.UTMDatum = utmDialog.Datum;
                }
                utmDialog.Dispose();

            }
            else if (radioPredefined.Checked)
            {
                PredefinedCoordForm PDCs = new PredefinedCoordForm(myPM.PredefinedCoordSystem);
                if (PDCs.ShowDialog() == DialogResult.OK)
                {
                    myPM.PredefinedCoordSystem = PDCs.CoordinateSystem;
                }
                PDCs.Dispose();
            }
            else if (radioPRJ.Checked)
            {
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.Filter = "ESRI Projection File (*.prj)|*.prj|All files (*.*)|*.*";
                openDialog.CheckFileExists = true;
                openDialog.ReadOnlyChecked = true;
                openDialog.Title = "Select the ESRI prj file with the required coordinate system";
                openDialog.FilterIndex = 0;
                // A previously chosen PRJ file pre-fills the dialog; otherwise it opens in the
                // default directory.
                if (myPM.PRJFile.Length > 0)
                    openDialog.FileName = myPM.PRJFile;
                else
                    openDialog.InitialDirectory = myPM.DefaultDirectory; ;
                DialogResult result = openDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // SetPRJFile reports failure with false, and the user is told the file could
                    // not be read.
                    if (!myPM.SetPRJFile(openDialog.FileName))
                    {
                        MessageBox.Show("Unable to read the ESRI prj file.\nDoes it exist and is formatted correctly?",
                                        "PriroMex: Error Reading Coordinate System",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            UpdateCoordSysGUI();
        }

        /// <summary>
        /// Each radio's Click writes its type to the model at once and then refreshes the GUI, so
        /// the choice is kept even if the dialog is cancelled.
        /// </summary>
        private void radioGeographic_Click(object sender, EventArgs e)
        {
            myPM.CoordSystemTypeToUse = ParameterModel.CoordSysTypeEnum.GeographicWGS84;
            UpdateCoordSysGUI();
        }

        private void radioUTM_Click(object sender, EventArgs e)
        {
            myPM.CoordSystemTypeToUse = ParameterModel.CoordSysTypeEnum.UTM;
            UpdateCoordSysGUI();
        }

        private void radioPredefined_Click(object sender, EventArgs e)
        {
            myPM.CoordSystemTypeToUse = ParameterModel.CoordSysTypeEnum.Predefined;
            UpdateCoordSysGUI();
        }

        private void radioPRJ_Click(object sender, EventArgs e)
        {
            myPM.CoordSystemTypeToUse = ParameterModel.CoordSysTypeEnum.PRJ;
            UpdateCoordSysGUI();
        }
    }
}
