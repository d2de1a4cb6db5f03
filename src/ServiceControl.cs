using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace ServicesCtl
{
    /// <summary>
    /// User settings: the names of the services shown in the tray menu and the last size of the
    /// settings form.
    /// </summary>
    internal sealed class ServiceControl : ApplicationSettingsBase
    {
        private static ServiceControl defaultInstance = (ServiceControl)Synchronized(new ServiceControl());

        public static ServiceControl Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        public StringCollection SelectedServices
        {
            get { return (StringCollection)this["SelectedServices"]; }
            set { this["SelectedServices"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Size SettingsFormSize
        {
            get { return (Size)this["SettingsFormSize"]; }
            set { this["SettingsFormSize"] = value; }
        }
    }
}
