/*
 * Shows a fixed-size dialog listing the names from OGRWrapper.OGRStringTables.GetCoordSystems(),
 * preselects the system passed to the constructor, and gives back the user's pick through
 * CoordinateSystem once the dialog closes. List position and enum value are cast to each other in
 * both directions, so the names must come in the order of the enum's numeric values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PriroMex
{
    /// <summary>
    /// Chooses one of OGRWrapper's predefined coordinate systems
    /// </summary>
    internal class PredefinedCoordForm : Form
    {
        private ComboBox comboCoordSys;

        internal PredefinedCoordForm(OGRWrapper.CoordSystemEnum current)
        {
            Text = "Predefined Coordinate System";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 85);

            comboCoordSys = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 10), Size = new Size(320, 20) };
            comboCoordSys.Items.AddRange(OGRWrapper.OGRStringTables.GetCoordSystems());
            // A value of -1 leaves nothing selected, and a value at or past the item count makes
            // this setter throw ArgumentOutOfRangeException.
            comboCoordSys.SelectedIndex = (int)current;

            Button buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 50), Size = new Size(85, 25) };
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 50), Size = new Size(85, 25) };
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            Controls.AddRange(new Control[] { comboCoordSys, buttonOK, buttonCancel });
        }

        internal OGRWrapper.CoordSystemEnum CoordinateSystem
        {
            get { return (OGRWrapper.CoordSystemEnum)comboCoordSys.SelectedIndex; }
        }
    }
}
