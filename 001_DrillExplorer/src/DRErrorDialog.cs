/*
 * Dialog of fixed 600 by 300 size, centred on its parent, showing a message in a read-only
 * scrolling text box above an OK button that Enter also presses.
 */
using System.Windows.Forms;

namespace DrillExplorer
{
    /// <summary>
    /// Dialog that shows an error message, with a button that closes it
    /// </summary>
    public class DRErrorDialog : Form
    {
        public DRErrorDialog(string message)
        {
            Text = "Error";
            Width = 600;
            Height = 300;
            StartPosition = FormStartPosition.CenterParent;

            Button okButton = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            TextBox messageBox = new TextBox { Text = message, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            // The fill control is added first so the bottom-docked button, added after it, claims
            // its edge and the text box fills what remains.
            Controls.Add(messageBox);
            Controls.Add(okButton);
            AcceptButton = okButton;
        }
    }
}
