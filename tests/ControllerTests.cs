/*
 * Exercises Controller through its private tray icon and context menu, with services.txt holding
 * three services. xUnit builds a new instance for every test, so the constructor rewrites the
 * file, clears the saved selection, creates a Controller and then saves four names, and Dispose
 * disposes that Controller's icon. Helpers read private fields by reflection, raise the menu's
 * Popup as a right-click would, and drive modal dialogs from a timer.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ServicesCtl.Tests
{
    /// <summary>
    /// One test a job, through a Controller and its tray menu; the services are in services.txt.
    /// </summary>
    public class ControllerTests : IDisposable
    {
        private Controller controller;

        public ControllerTests()
        {
            // One service each in the Stopped, Running and StartPending states, whose menu items
            // the popup test checks.
            File.WriteAllLines("services.txt", new[] { "a\tService A\tStopped", "b\tService B\tRunning", "c\tService C\tStartPending" });
            ServiceControl.Default.SelectedServices = null;
            controller = new Controller();
            // The name gone matches no line of services.txt: the popup leaves it out, while Cancel
            // keeps it saved.
            ServiceControl.Default.SelectedServices.AddRange(new[] { "a", "b", "c", "gone" });
        }

        public void Dispose()
        {
            Field<NotifyIcon>("notifyicon").Dispose();
        }

        private T Field<T>(string name)
        {
            // GetField yields null for a wrong name, and GetValue then throws
            // NullReferenceException.
            return (T)typeof(Controller).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }

        private Menu.MenuItemCollection Popup()
        {
            ContextMenu menu = Field<ContextMenu>("menu");
            // OnPopup is protected; invoking it runs the Popup handlers, and the items read
            // afterwards are the ones they leave.
            typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
            return menu.MenuItems;
        }

        private static ServiceControllerStatus Status(string name)
        {
            // Reads the file afresh, so it sees what Start or Stop wrote; Single throws unless
            // exactly one service has the name.
            return ServiceController.GetServices().Single(service => service.ServiceName == name).Status;
        }

        /// <summary>
        /// Clicks a service's item and waits for the progress dialog to close by itself.
        /// </summary>
        private static void ClickAndWait(MenuItem item)
        {
            item.PerformClick();
            // Up to 100 rounds of 20 ms, about two seconds; DoEvents lets the dialog's own timer
            // tick, poll the service and close the dialog.
            for (int i = 0; i < 100 && Application.OpenForms.OfType<ProgressDialog>().Any(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.Empty(Application.OpenForms.OfType<ProgressDialog>());
        }

        /// <summary>
        /// Clicks an item that shows a modal dialog, hands the dialog to act and closes it with result.
        /// </summary>
        private static void WithDialog<T>(MenuItem item, Action<T> act, DialogResult result) where T : Form
        {
            // Started before the click because ShowDialog blocks; its modal loop still dispatches
            // this timer's ticks, so the handler finds the open dialog, stops further ticks, lets
            // act work on it, and setting DialogResult closes it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Tick += delegate
            {
                foreach (T form in Application.OpenForms.OfType<T>().ToArray())
                {
                    timer.Dispose();
                    act(form);
                    form.DialogResult = result;
                }
            };
            timer.Start();
            item.PerformClick();
        }

        [Fact]
        public void StartShowsIconWithText()
        {
            NotifyIcon icon = Field<NotifyIcon>("notifyicon");
            Assert.True(icon.Visible);
            Assert.NotNull(icon.Icon);
            Assert.Equal("Services control", icon.Text);
        }

        [Fact]
        public void PopupListsInstalledSavedServicesByStatus()
        {
            Menu.MenuItemCollection items = Popup();
            Assert.Equal(new[] { "Service A", "Service B", "Service C", "-", "About", "Help", "Settings", "-", "Exit" }, items.Cast<MenuItem>().Select(item => item.Text));
            // Each service item holds a start entry then a stop entry; Service A is Stopped, so
            // only start is enabled, and Running Service B is the reverse.
            Assert.Equal(new[] { true, false }, items[0].MenuItems.Cast<MenuItem>().Select(item => item.Enabled));
            Assert.Equal(new[] { false, true }, items[1].MenuItems.Cast<MenuItem>().Select(item => item.Enabled));
            // A pending status gives no entries at all.
            Assert.Empty(items[2].MenuItems);
        }

        [Fact]
        public void StartItemStartsService()
        {
            ClickAndWait(Popup()[0].MenuItems[0]);
            Assert.Equal(ServiceControllerStatus.Running, Status("a"));
        }

        [Fact]
        public void StopItemStopsService()
        {
            ClickAndWait(Popup()[1].MenuItems[1]);
            Assert.Equal(ServiceControllerStatus.Stopped, Status("b"));
        }

        [Fact]
        public void SettingsOkSavesCheckedServicesAndSize()
        {
            // The dialog should open at this saved size; then the first entry, Service A, is
            // unchecked and the form resized, and OK should save b and c and the new size. The
            // names checked at open omit gone, which is not installed.
            ServiceControl.Default.SettingsFormSize = new Size(400, 350);
            Size openedSize = Size.Empty;
            string[] checkedAtOpen = null;
            WithDialog<ServicesSettingsForm>(Popup()[6], form =>
            {
                openedSize = form.Size;
                checkedAtOpen = form.SelectedServices.Cast<ServiceController>().Select(service => service.ServiceName).ToArray();
                form.Controls.OfType<CheckedListBox>().Single().SetItemChecked(0, false);
                form.Size = new Size(450, 300);
            }, DialogResult.OK);
            Assert.Equal(new Size(400, 350), openedSize);
            Assert.Equal(new[] { "a", "b", "c" }, checkedAtOpen);
            Assert.Equal(new[] { "b", "c" }, ServiceControl.Default.SelectedServices.Cast<string>());
            Assert.Equal(new Size(450, 300), ServiceControl.Default.SettingsFormSize);
            Assert.Equal("Service B", Popup()[0].Text);
        }

        [Fact]
        public void SettingsCancelKeepsSavedServices()
        {
            WithDialog<ServicesSettingsForm>(Popup()[6], form => form.Controls.OfType<CheckedListBox>().Single().SetItemChecked(0, false), DialogResult.Cancel);
            Assert.Equal(new[] { "a", "b", "c", "gone" }, ServiceControl.Default.SelectedServices.Cast<string>());
        }

        [Fact]
        public void AboutShowsProductAndVersion()
        {
            string text = null;
            WithDialog<AboutBox1>(Popup()[4], form => text = form.Controls.OfType<Label>().Single().Text, DialogResult.OK);
            Assert.Contains("ServicesCtl", text);
            Assert.Contains("Version 1.0.0", text);
        }

        [Fact]
        public void HelpShowsTextModeless()
        {
            // PerformClick returns with the help window still open, which holds only for a
            // modeless window.
            Popup()[5].PerformClick();
            HelpDialog help = Application.OpenForms.OfType<HelpDialog>().Single();
            Assert.Contains("administrator rights", help.Controls.OfType<TextBox>().Single().Text);
            help.Close();
        }

        [Fact]
        public void ExitRemovesIconAndEndsLoop()
        {
            bool exited = false;
            Application.ApplicationExit += delegate { exited = true; };
            MenuItem exit = Popup()[8];
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            // The click waits for a tick so that it happens inside the message loop
            // Application.Run starts; the test ends only if Exit stops that loop.
            timer.Tick += delegate
            {
                timer.Dispose();
                exit.PerformClick();
            };
            timer.Start();
            Application.Run();
            Assert.True(exited);
            Assert.Null(Field<NotifyIcon>("notifyicon").Icon);
        }
    }
}
