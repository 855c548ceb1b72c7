namespace PriroMex
{
    partial class BoundaryDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.radioAllPins = new System.Windows.Forms.RadioButton();
            this.radioPushpinSet = new System.Windows.Forms.RadioButton();
            this.radioArea = new System.Windows.Forms.RadioButton();
            this.checkExtend = new System.Windows.Forms.CheckBox();
            this.textExtend = new System.Windows.Forms.TextBox();
            this.labelDUnits = new System.Windows.Forms.Label();
            this.comboPushpinSets = new System.Windows.Forms.ComboBox();
            this.checkIncludeShapes = new System.Windows.Forms.CheckBox();
            this.radioNone = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(49, 218);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(177, 218);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(239, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Create a boundary shape around the pushpins in:";
            // 
            // radioAllPins
            // 
            this.radioAllPins.AutoSize = true;
            this.radioAllPins.Location = new System.Drawing.Point(16, 37);
            this.radioAllPins.Name = "radioAllPins";
            this.radioAllPins.Size = new System.Drawing.Size(101, 17);
            this.radioAllPins.TabIndex = 3;
            this.radioAllPins.TabStop = true;
            this.radioAllPins.Text = "All Pushpin Sets";
            this.toolTip1.SetToolTip(this.radioAllPins, "Select this to use all pushpins from all pushpin sets");
            this.radioAllPins.UseVisualStyleBackColor = true;
            this.radioAllPins.CheckedChanged += new System.EventHandler(this.radioAllPins_CheckedChanged);
            // 
            // radioPushpinSet
            // 
            this.radioPushpinSet.AutoSize = true;
            this.radioPushpinSet.Location = new System.Drawing.Point(16, 63);
            this.radioPushpinSet.Name = "radioPushpinSet";
            this.radioPushpinSet.Size = new System.Drawing.Size(85, 17);
            this.radioPushpinSet.TabIndex = 4;
            this.radioPushpinSet.TabStop = true;
            this.radioPushpinSet.Text = "Pushpin Set:";
            this.toolTip1.SetToolTip(this.radioPushpinSet, "Select this to use all pushpins from the selected pushpin set");
            this.radioPushpinSet.UseVisualStyleBackColor = true;
            this.radioPushpinSet.CheckedChanged += new System.EventHandler(this.radioPushpinSet_CheckedChanged);
            // 
            // radioArea
            // 
            this.radioArea.AutoSize = true;
            this.radioArea.Location = new System.Drawing.Point(16, 89);
            this.radioArea.Name = "radioArea";
            this.radioArea.Size = new System.Drawing.Size(114, 17);
            this.radioArea.TabIndex = 5;
            this.radioArea.TabStop = true;
            this.radioArea.Text = "The Selected Area";
            this.toolTip1.SetToolTip(this.radioArea, "Select this to use all pushpins within the selected area");
            this.radioArea.UseVisualStyleBackColor = true;
            this.radioArea.CheckedChanged += new System.EventHandler(this.radioArea_CheckedChanged);
            // 
            // checkExtend
            // 
            this.checkExtend.AutoSize = true;
            this.checkExtend.Location = new System.Drawing.Point(20, 180);
            this.checkExtend.Name = "checkExtend";
            this.checkExtend.Size = new System.Drawing.Size(105, 17);
            this.checkExtend.TabIndex = 9;
            this.checkExtend.Text = "Extend shape by";
            this.toolTip1.SetToolTip(this.checkExtend, "Check this checkbox if you wish to extend the boundary shape by a linear distance");
            this.checkExtend.UseVisualStyleBackColor = true;
            this.checkExtend.CheckedChanged += new System.EventHandler(this.checkExtend_CheckedChanged);
            // 
            // textExtend
            // 
            this.textExtend.Location = new System.Drawing.Point(131, 178);
            this.textExtend.Name = "textExtend";
            this.textExtend.Size = new System.Drawing.Size(39, 20);
            this.textExtend.TabIndex = 10;
            this.toolTip1.SetToolTip(this.textExtend, "The distance to extend the boundary shape by.");
            // 
            // labelDUnits
            // 
            this.labelDUnits.AutoSize = true;
            this.labelDUnits.Location = new System.Drawing.Point(175, 182);
            this.labelDUnits.Name = "labelDUnits";
            this.labelDUnits.Size = new System.Drawing.Size(57, 13);
            this.labelDUnits.TabIndex = 8;
            this.labelDUnits.Text = "kilometers.";
            // 
            // comboPushpinSets
            // 
            this.comboPushpinSets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPushpinSets.FormattingEnabled = true;
            this.comboPushpinSets.Location = new System.Drawing.Point(121, 61);
            this.comboPushpinSets.Name = "comboPushpinSets";
            this.comboPushpinSets.Size = new System.Drawing.Size(121, 21);
            this.comboPushpinSets.TabIndex = 8;
            this.toolTip1.SetToolTip(this.comboPushpinSets, "Selected the required source pushpin set");
            this.comboPushpinSets.SelectedIndexChanged += new System.EventHandler(this.comboPushpinSets_SelectedIndexChanged);
            // 
            // checkIncludeShapes
            // 
            this.checkIncludeShapes.AutoSize = true;
            this.checkIncludeShapes.Location = new System.Drawing.Point(16, 142);
            this.checkIncludeShapes.Name = "checkIncludeShapes";
            this.checkIncludeShapes.Size = new System.Drawing.Size(145, 17);
            this.checkIncludeShapes.TabIndex = 7;
            this.checkIncludeShapes.Text = "Include Selected Shapes";
            this.toolTip1.SetToolTip(this.checkIncludeShapes, "Check this checkbox if you wish to use shape vertices as input data points in adition to or instead of pushpin points.");
            this.checkIncludeShapes.UseVisualStyleBackColor = true;
            this.checkIncludeShapes.CheckedChanged += new System.EventHandler(this.checkIncludeShapes_CheckedChanged);
            // 
            // radioNone
            // 
            this.radioNone.AutoSize = true;
            this.radioNone.Location = new System.Drawing.Point(16, 115);
            this.radioNone.Name = "radioNone";
            this.radioNone.Size = new System.Drawing.Size(85, 17);
            this.radioNone.TabIndex = 6;
            this.radioNone.TabStop = true;
            this.radioNone.Text = "No Pushpins";
            this.toolTip1.SetToolTip(this.radioNone, "Select this if you only wish to use shapes for the source locations");
            this.radioNone.UseVisualStyleBackColor = true;
            this.radioNone.CheckedChanged += new System.EventHandler(this.radioNone_CheckedChanged);
            // 
            // BoundaryDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 262);
            this.ControlBox = false;
            this.Controls.Add(this.radioNone);
            this.Controls.Add(this.checkIncludeShapes);
            this.Controls.Add(this.comboPushpinSets);
            this.Controls.Add(this.labelDUnits);
            this.Controls.Add(this.textExtend);
            this.Controls.Add(this.checkExtend);
            this.Controls.Add(this.radioArea);
            this.Controls.Add(this.radioPushpinSet);
            this.Controls.Add(this.radioAllPins);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BoundaryDlg";
            this.ShowInTaskbar = false;
            this.Text = "Boundary Shape";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radioAllPins;
        private System.Windows.Forms.RadioButton radioPushpinSet;
        private System.Windows.Forms.RadioButton radioArea;
        private System.Windows.Forms.CheckBox checkExtend;
        private System.Windows.Forms.TextBox textExtend;
        private System.Windows.Forms.Label labelDUnits;
        private System.Windows.Forms.ComboBox comboPushpinSets;
        private System.Windows.Forms.CheckBox checkIncludeShapes;
        private System.Windows.Forms.RadioButton radioNone;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
