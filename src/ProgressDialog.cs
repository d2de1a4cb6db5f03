using System;
using System.Drawing;
using System.Resources;
using System.ServiceProcess;
using System.Windows.Forms;

namespace ServicesCtl
{
    /// <summary>
    /// Modeless dialog with a marquee bar, shown while a service starts or stops. It polls the
    /// service and closes once the service reaches the awaited status.
    /// </summary>
    class ProgressDialog : Form
    {
        private ResourceManager messages = new ResourceManager("ServicesCtl.Messages", typeof(ProgressDialog).Assembly);

        private Label label = new Label();
        private Timer timer = new Timer();

        private ServiceController service;
        private ServiceControllerStatus awaitedStatus;

        public ProgressDialog()
        {
            Text = messages.GetString("ProgressDialog_Form_Text");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(300, 70);
            label.SetBounds(10, 10, 280, 20);
            ProgressBar bar = new ProgressBar();
            bar.Style = ProgressBarStyle.Marquee;
            bar.SetBounds(10, 40, 280, 20);
            Controls.Add(label);
            Controls.Add(bar);

            timer.Interval = 250;
            timer.Tick += new EventHandler(timer_Tick);
            FormClosed += delegate { timer.Dispose(); };
        }

        public void StartService(ServiceController service)
        {
            Watch(service, ServiceControllerStatus.Running, "ProgressDialog_Label_Starting");
        }

        public void StopService(ServiceController service)
        {
            Watch(service, ServiceControllerStatus.Stopped, "ProgressDialog_Label_Stopping");
        }

        public void Cancel()
        {
            Close();
        }

        private void Watch(ServiceController service, ServiceControllerStatus status, string messageKey)
        {
            this.service = service;
            awaitedStatus = status;
            label.Text = string.Format(messages.GetString(messageKey), service.DisplayName);
            Show();
            timer.Start();
        }

        /// <summary>
        /// Reads the service's status again and closes the dialog once it is the awaited one.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            service.Refresh();
            if (service.Status == awaitedStatus)
            {
                Close();
            }
        }
    }
}
