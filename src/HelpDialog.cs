/*
 * Shows a resizable window whose only control, a read-only multi-line text box filling it, holds
 * the help text from the Messages resources.
 */
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace ServicesCtl
{
    /// <summary>
    /// Shows the help text in a read-only text box.
    /// </summary>
    class HelpDialog : Form
    {
        public HelpDialog()
        {
            ResourceManager messages = new ResourceManager("ServicesCtl.Messages", typeof(HelpDialog).Assembly);
            Text = messages.GetString("HelpDialog_Form_Text");
            ClientSize = new Size(420, 200);

            TextBox textHelp = new TextBox();
            textHelp.Multiline = true;
            textHelp.ReadOnly = true;
            textHelp.Dock = DockStyle.Fill;
            // Splitting on '\n' alone leaves any '\r' of a Windows line break at the end of each
            // line.
            textHelp.Lines = messages.GetString("HelpDialog_TextBox_Text").Split('\n');
            Controls.Add(textHelp);
        }
    }
}
