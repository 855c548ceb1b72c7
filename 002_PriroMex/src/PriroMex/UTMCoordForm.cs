/*
 * Shows a fixed-size dialog for picking a UTM zone from
 * OGRWrapper.OGRStringTables.FetchUTMNames(), a north or south hemisphere, and a datum from
 * UTMDatumList(). The constructor starts on the first zone, north and the first datum.
 * SetUTMParams, called after construction and before the dialog is shown, puts in the caller's
 * values instead. After the dialog closes, UTMZone, Hemisphere and Datum read the controls back,
 * turning list positions into 1-based zone numbers and DatumEnum values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PriroMex
{
    /// <summary>
    /// Chooses a UTM zone, hemisphere and datum
    /// </summary>
    internal class UTMCoordForm : Form
    {
        private ComboBox comboZone;
        private RadioButton radioNorth;
        private RadioButton radioSouth;
        private ComboBox comboDatum;

        internal UTMCoordForm()
        {
            Text = "UTM Coordinate System";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 150);

            comboZone = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 10), Size = new Size(320, 20) };
            comboZone.Items.AddRange(OGRWrapper.OGRStringTables.FetchUTMNames());
            radioNorth = new RadioButton { Text = "North", Location = new Point(10, 45), Size = new Size(80, 20), Checked = true };
            radioSouth = new RadioButton { Text = "South", Location = new Point(100, 45), Size = new Size(80, 20) };
            comboDatum = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 75), Size = new Size(320, 20) };
            comboDatum.Items.AddRange(OGRWrapper.OGRStringTables.UTMDatumList());
            // These are set only after the lists are filled; on an empty list, index 0 throws
            // ArgumentOutOfRangeException.
            comboZone.SelectedIndex = 0;
            comboDatum.SelectedIndex = 0;

            Button buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 115), Size = new Size(85, 25) };
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 115), Size = new Size(85, 25) };
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            Controls.AddRange(new Control[] { comboZone, radioNorth, radioSouth, comboDatum, buttonOK, buttonCancel });
        }

        internal void SetUTMParams(int zone, bool north, OGRWrapper.DatumEnum datum)
        {
            // Zones count from 1 and list positions from 0, so zone 14 selects position 13 and
            // UTMZone then gives 14 back; zone 0 clears the selection, and a zone past the list's
            // length throws.
            comboZone.SelectedIndex = zone - 1;
            radioNorth.Checked = north;
            radioSouth.Checked = !north;
            comboDatum.SelectedIndex = (int)datum;
        }

        internal int UTMZone
        {
            get { return comboZone.SelectedIndex + 1; }
        }

        /// <summary>
        /// True means north and false means south.
        /// </summary>
        internal bool Hemisphere
        {
            get { return radioNorth.Checked; }
        }

        internal OGRWrapper.DatumEnum Datum
        {
            get { return (OGRWrapper.DatumEnum)comboDatum.SelectedIndex; }
        }
    }
}
