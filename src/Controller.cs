/*
 * Runs a notification-area icon whose context menu is rebuilt on each popup. The menu lists the
 * service names saved in user settings that are still installed, each with Start and Stop items
 * enabled according to the service's current status. The Start and Stop handlers show a progress
 * dialog, call the service through an impersonated identity, and undo the impersonation in a
 * finally block. The Settings item opens a form seeded with all installed services and the saved
 * selection, and on OK writes the chosen service names back to settings. All handlers share the
 * resource strings, the menu instance, the Administrator object and the settings singleton.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using log4net;

namespace ServicesCtl
{
    class Controller
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Controller));

        /// <summary>
        /// Supplies the tooltip and menu captions by key from the embedded Messages resources.
        /// </summary>
        private ResourceManager messages;

        private NotifyIcon notifyicon;
        private ContextMenu menu;

        private ArrayList controlledServices;

        /// <summary>
        /// Shared by every Start and Stop handler; each use pairs Impersonate with a Deimpersonate
        /// in finally.
        /// </summary>
        private Administrator administrator;

        public Controller()
        {
            //Load localized strings
            messages = new ResourceManager("ServicesCtl.Messages", System.Reflection.Assembly.GetExecutingAssembly());

            //Create notify icon in notification area
            notifyicon = new NotifyIcon();
            notifyicon.Visible = true;
            // Loads the icon from an embedded resource resolved relative to the Controller type's
            // namespace.
            notifyicon.Icon = new Icon(this.GetType(), "appicon.ico");
            notifyicon.Text = messages.GetString("Controller_NotifyIcon_Text");

            //Create popup menu for notify icon
            menu = new ContextMenu();
            // The menu starts empty and is filled on each Popup, so service statuses are read at
            // the moment the menu opens.
            menu.Popup += new EventHandler(notifyIcon_Popup);
            notifyicon.ContextMenu = menu;

            administrator = new Administrator();

            //Temporary fix: user settings doesn't keep initial values
            if (ServiceControl.Default.SelectedServices == null)
            {
                // The popup and settings handlers both iterate this collection, and the settings
                // handler clears it, so a null value would throw a NullReferenceException on first
                // use.
                ServiceControl.Default.SelectedServices = new System.Collections.Specialized.StringCollection();
            }
        }

        /// <summary>
        /// Build Popup menu according to controlled sevices statuses and buttons it offer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_Popup(object sender, EventArgs e)
        {
            // The whole menu is regenerated, so items from the previous popup are discarded first.
            menu.MenuItems.Clear();

            //Building of dynamic part of menu - information about controlled services
            ServiceController[] services = ServiceController.GetServices();

            //searching of controller services in selected list
            ArrayList foundServices = new ArrayList();
            // Saved names whose service is no longer installed are skipped, because the lookup
            // returns null for them; the menu order follows the saved order.
            foreach (string serviceName in ServiceControl.Default.SelectedServices)
            {
                ServiceController service = findServiceController(services, serviceName);
                if (service != null)
                {
                    foundServices.Add(service);
                }
            }
            // Six fixed entries follow the services: two separators plus Info, Help, Settings and
            // Exit. For example, three found services give an array of 9, with services at 0 to 2
            // and Exit at 8.
            MenuItem[] listServiceItems = new MenuItem[foundServices.Count + 6];
            int i = 0;

            //building menu items for found services
            foreach (ServiceController service in foundServices)
            {
                MenuItem serviceitem = new MenuItem(service.DisplayName);

                // Only Stopped and Running get Start/Stop children; a service in any other status,
                // such as pending or paused, appears as an item with no submenu.
                switch (service.Status)
                {
                    //if service is stopped then only start button should be enabled
                    case ServiceControllerStatus.Stopped:
                        MenuItem serviceStart = new MenuItem(messages.GetString("Controller_MenuItem_Start"));
                        serviceStart.Click += delegate(object ex, EventArgs ea)
                        {
                            // The progress dialog is started before impersonation and is cancelled
                            // if impersonation fails or Start throws.
                            ProgressDialog pd = new ProgressDialog();
                            pd.StartService(service);
                            try
                            {
                                if (administrator.Impersonate())
                                {
                                    service.Start();
                                }
                                else
                                {
                                    pd.Cancel();
                                }
                            }
                            catch
                            {
                                pd.Cancel();
                                // After cancelling the dialog, the original exception is rethrown
                                // so it still leaves the click handler.
                                throw;
                            }
                            finally
                            {
                                // Runs even when Impersonate returned false or Start threw, so the
                                // identity is always reverted.
                                administrator.Deimpersonate();
                            }
                        };
                        serviceitem.MenuItems.Add(serviceStart);
                        MenuItem serviceStop = new MenuItem(messages.GetString("Controller_MenuItem_Stop"));
                        // The disabled Stop item keeps both actions visible while showing that
                        // only Start applies.
                        serviceStop.Enabled = false;
                        serviceitem.MenuItems.Add(serviceStop);
                        break;
                    //if service is running then only stop button should be enabled
                    case ServiceControllerStatus.Running:
                        MenuItem serviceStart1 = new MenuItem(messages.GetString("Controller_MenuItem_Start"));
                        serviceStart1.Enabled = false;
                        serviceitem.MenuItems.Add(serviceStart1);
                        MenuItem serviceStop1 = new MenuItem(messages.GetString("Controller_MenuItem_Stop"));
                        serviceStop1.Click += delegate(object ex, EventArgs ea)
                        {
                            ProgressDialog pd = new ProgressDialog();
                            pd.StopService(service);
                            try
                            {
                                if (administrator.Impersonate())
                                {
                                    // Mirrors the Start handler: the dialog is cancelled when
                                    // impersonation fails or Stop throws, and impersonation is
                                    // reverted in finally.
                                    service.Stop();
                                }
                                else
                                {
                                    pd.Cancel();
                                }
                            }
                            catch
                            {
                                pd.Cancel();
                                throw;
                            }
                            finally
                            {
                                administrator.Deimpersonate();
                            }
                        };
                        serviceitem.MenuItems.Add(serviceStop1);
                        break;
                }

                //add service menu to list
                listServiceItems[i] = serviceitem;
                i++;
            }

            //add separator
            listServiceItems[i] = new MenuItem("-");
            i++;

            //add menu items
            listServiceItems[i] = new MenuItem(messages.GetString("Controller_MenuItem_Info"), new EventHandler(menuItemInfo_Click));
            i++;
            listServiceItems[i] = new MenuItem(messages.GetString("Controller_MenuItem_Help"), new EventHandler(menuItemHelp_Click));
            i++;
            listServiceItems[i] = new MenuItem(messages.GetString("Controller_MenuItem_Settings"), new EventHandler(menuItemSettings_Click));
            i++;

            //add separator
            listServiceItems[i] = new MenuItem("-");
            i++;

            // The index is not incremented after Exit because this is the final slot, at
            // foundServices.Count + 5.
            listServiceItems[i] = new MenuItem(messages.GetString("Controller_MenuItem_Exit"), new EventHandler(menuItemExit_Click));

            // Every slot in the array has been filled by this point, so AddRange receives no null
            // entries.
            menu.MenuItems.AddRange(listServiceItems);
        }

        /// <summary>
        /// Exit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // Disposing the icon first removes it from the notification area before the message
            // loop ends.
            notifyicon.Dispose();
            // Ends the Application.Run loop started in Program.Main, which lets Main log
            // termination.
            Application.Exit();
        }

        /// <summary>
        /// Show about box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemInfo_Click(object sender, EventArgs e)
        {
            AboutBox1 about = new AboutBox1();
            about.ShowDialog();
            // A form shown with ShowDialog is not disposed on close, so it is released here.
            about.Dispose();
        }

        /// <summary>
        /// Show help window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemHelp_Click(object sender, EventArgs e)
        {
            HelpDialog help = new HelpDialog();
            // The help form is shown modeless and is not disposed here; each click opens another
            // window.
            help.Show();
        }

        /// <summary>
        /// Show dialog window with services list and options for service controlling.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemSettings_Click(object sender, EventArgs e)
        {
            ServicesSettingsForm settings = new ServicesSettingsForm();

            Size savedSize = ServiceControl.Default.SettingsFormSize;
            // A saved size is applied only when both dimensions exceed 100 pixels, so an unset or
            // tiny value leaves the form at its designer size.
            if (savedSize.Height > 100 && savedSize.Width > 100)
            {
                settings.Size = savedSize;
            }

            // Fresh instances are read so that the selected entries are the same objects as the
            // ones in the available list.
            ServiceController[] services = ServiceController.GetServices();
            settings.AvailableServices = services;

            ArrayList selectedServices = new ArrayList();
            foreach (string serviceName in ServiceControl.Default.SelectedServices)
            {
                ServiceController service = findServiceController(services, serviceName);
                if (service != null)
                {
                    selectedServices.Add(service);
                }
            }
            settings.SelectedServices = selectedServices;

            DialogResult dr =settings.ShowDialog();

            // Only OK changes the stored selection; any other result keeps the previous names.
            if (dr.Equals(DialogResult.OK))
            {
                selectedServices = settings.SelectedServices;
                controlledServices = selectedServices;

                // Clearing and re-adding makes the stored names mirror the dialog's list exactly,
                // in the dialog's order.
                ServiceControl.Default.SelectedServices.Clear();
                foreach (ServiceController service in selectedServices)
                {
                    //save settings
                    ServiceControl.Default.SelectedServices.Add(service.ServiceName);
                }
            }

            // The form size is stored whatever the dialog result, and Save persists both size and
            // selection.
            ServiceControl.Default.SettingsFormSize = settings.Size;

            ServiceControl.Default.Save();
            settings.Dispose();
        }

        /// <summary>
        /// Linear search that returns the first service whose ServiceName equals the given name by
        /// case-sensitive string comparison, or null when none matches.
        /// </summary>
        private ServiceController findServiceController(ServiceController[] services, string serviceName)
        {
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == serviceName)
                {
                    return service;
                }
            }
            return null;
        }
    }
}
