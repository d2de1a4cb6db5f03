using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace ServicesCtl
{
    /// <summary>
    /// Shows the assembly's product, version, copyright, company and description.
    /// </summary>
    class AboutBox1 : Form
    {
        public AboutBox1()
        {
            Assembly assembly = typeof(AboutBox1).Assembly;
            // Supplies the form title, the version format and the button caption; GetString gives
            // null for a key the resources lack.
            ResourceManager messages = new ResourceManager("ServicesCtl.Messages", assembly);
            Text = messages.GetString("AboutBox1_Form_Text");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(320, 170);

            Label labelInfo = new Label();
            labelInfo.SetBounds(10, 10, 300, 115);
            labelInfo.Text = string.Join(Environment.NewLine,
                Attribute<AssemblyProductAttribute>(assembly).Product,
                string.Format(messages.GetString("AboutBox1_LabelVersion_Text"), assembly.GetName().Version),
                Attribute<AssemblyCopyrightAttribute>(assembly).Copyright,
                Attribute<AssemblyCompanyAttribute>(assembly).Company,
                Attribute<AssemblyDescriptionAttribute>(assembly).Description);

            Button buttonOK = new Button();
            buttonOK.Text = messages.GetString("AboutBox1_ButtonOK_Text");
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(235, 135, 75, 25);

            // With DialogResult set on the button, a click closes the form when it was shown by
            // ShowDialog, and AcceptButton lets Enter do the same.
            AcceptButton = buttonOK;
            Controls.AddRange(new Control[] { labelInfo, buttonOK });
        }

        /// <summary>
        /// GetCustomAttribute returns null when the assembly carries no attribute of type T.
        /// </summary>
        private static T Attribute<T>(Assembly assembly) where T : Attribute
        {
            return (T)System.Attribute.GetCustomAttribute(assembly, typeof(T));
        }
    }
}
