/*
 * A licence dialog built in code. Its state text comes from the KeyVerifier's flags, or only a
 * missing-store message when there is no keystore. Continue Trial closes with OK and is enabled
 * only while the trial has days left, has not expired and a keystore exists. Enter Key passes the
 * name and key to CheckAndSetKey and closes with OK on acceptance; otherwise it warns and leaves
 * the dialog open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PriroMex
{
    /// <summary>
    /// The licence dialog: shows the trial's days left and the licence state, and takes a name
    /// and key. OK lets the add-in go on: while the trial runs and a keystore exists, or once a
    /// key is accepted. Cancel otherwise.
    /// </summary>
    internal class NagForm : Form
    {
        private KeyVerifier myKV;
        private Label labelState;
        private TextBox textName;
        private TextBox textKey;
        private Button buttonKey;
        private Button buttonContinue;
        private Button buttonCancel;

        internal NagForm(KeyVerifier kv, int daysLeft, bool noKeystore)
        {
            myKV = kv;

            Text = "PriroMex: Licence";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 210);

            labelState = new Label { Location = new Point(10, 10), Size = new Size(380, 80) };
            // Without a keystore none of the verifier's details are shown.
            if (noKeystore)
                labelState.Text = "No licence store was found.";
            else
                labelState.Text = "Registered to: " + kv.RegisteredName + "\n" +
                    (kv.ValidKey ? "Licensed" : "Trial licence") +
                    (kv.TrialLicense ? ", " + daysLeft.ToString() + " days left" : "") +
                    (kv.Expired ? "\nThe trial has expired." : "") +
                    (kv.Upgradable ? "\nThis licence can be upgraded." : "");

            Label labelName = new Label { Text = "Name:", Location = new Point(10, 100), Size = new Size(50, 20) };
            textName = new TextBox { Location = new Point(60, 98), Size = new Size(330, 20) };
            Label labelKey = new Label { Text = "Key:", Location = new Point(10, 130), Size = new Size(50, 20) };
            textKey = new TextBox { Location = new Point(60, 128), Size = new Size(330, 20) };

            buttonKey = new Button { Text = "Enter Key", Location = new Point(60, 170), Size = new Size(100, 25) };
            buttonKey.Click += new EventHandler(buttonKey_Click);
            buttonContinue = new Button { Text = "Continue Trial", Location = new Point(170, 170), Size = new Size(110, 25) };
            buttonContinue.DialogResult = DialogResult.OK;
            // All three must hold: with zero days left the button stays disabled even if Expired
            // is false.
            buttonContinue.Enabled = !kv.Expired && daysLeft > 0 && !noKeystore;
            buttonCancel = new Button { Text = "Cancel", Location = new Point(290, 170), Size = new Size(100, 25) };
            buttonCancel.DialogResult = DialogResult.Cancel;
            // The Escape key also closes the dialog with Cancel.
            CancelButton = buttonCancel;

            Controls.AddRange(new Control[] { labelState, labelName, textName, labelKey, textKey, buttonKey, buttonContinue, buttonCancel });
        }

        private void buttonKey_Click(object sender, EventArgs e)
        {
            bool bAccepted;
            try
            {
                // An exception while checking counts as a rejected key and gets the same warning.
                bAccepted = myKV.CheckAndSetKey(textName.Text, textKey.Text);
            }
            catch
            {
                bAccepted = false;
            }

            if (bAccepted)
            {
                // Setting DialogResult closes the modal dialog with OK.
                DialogResult = DialogResult.OK;
                return;
            }
            MessageBox.Show(this, "The name and key were not accepted. Please check them and try again.",
                "PriroMex: Licence", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
