/*
 * Lets the user pick services from a checked list of ServiceController objects, then confirm with
 * OK or drop the choice with Cancel. The list must first be filled through AvailableServices
 * before SelectedServices can check saved entries, and SelectedServices reads the checked ones
 * back.
 */
using System.Collections;
using System.Drawing;
using System.Resources;
using System.ServiceProcess;
using System.Windows.Forms;

namespace ServicesCtl
{
    /// <summary>
    /// Lists the installed services with a check box each; the checked ones are shown in the tray
    /// menu.
    /// </summary>
    class ServicesSettingsForm : Form
    {
        private CheckedListBox servicesList = new CheckedListBox();

        public ServicesSettingsForm()
        {
            ResourceManager messages = new ResourceManager("ServicesCtl.Messages", typeof(ServicesSettingsForm).Assembly);
            Text = messages.GetString("ServicesSettingsForm_Form_Text");
            ClientSize = new Size(320, 300);

            servicesList.SetBounds(10, 10, 300, 245);
            // Anchored on all four sides, the list grows with the form, while the buttons,
            // anchored bottom-right, keep to that corner.
            servicesList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            servicesList.CheckOnClick = true;
            // Items are ServiceController objects, so the list shows each one's DisplayName
            // property instead of ToString.
            servicesList.DisplayMember = "DisplayName";

            Button buttonOK = new Button();
            buttonOK.Text = messages.GetString("ServicesSettingsForm_ButtonOK_Text");
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(154, 265, 75, 25);
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Button buttonCancel = new Button();
            buttonCancel.Text = messages.GetString("ServicesSettingsForm_ButtonCancel_Text");
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(235, 265, 75, 25);
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { servicesList, buttonOK, buttonCancel });
        }

        public ServiceController[] AvailableServices
        {
            set
            {
                // Refilling also drops every check, so this must be set before SelectedServices.
                servicesList.Items.Clear();
                servicesList.Items.AddRange(value);
            }
        }

        /// <summary>
        /// The checked services; setting it checks the given ones, which must be items of
        /// AvailableServices.
        /// </summary>
        public ArrayList SelectedServices
        {
            // Copies the checked items, in list order, into a new ArrayList that later check
            // changes leave alone.
            get { return new ArrayList(servicesList.CheckedItems); }
            set
            {
                // Only adds checks; items already checked stay checked.
                foreach (ServiceController service in value)
                {
                    // IndexOf compares items with Equals; a service not in the list gives -1, and
                    // SetItemChecked then throws ArgumentOutOfRangeException.
                    servicesList.SetItemChecked(servicesList.Items.IndexOf(service), true);
                }
            }
        }
    }
}
