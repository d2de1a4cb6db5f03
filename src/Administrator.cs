using System.Security.Principal;
using log4net;

namespace ServicesCtl
{
    /// <summary>
    /// Runs the service calls under the current identity when it holds administrator rights.
    /// </summary>
    class Administrator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Administrator));

        private WindowsImpersonationContext context;

        /// <summary>
        /// Impersonates the current identity when it is in the built-in Administrators role;
        /// otherwise logs a warning and returns false.
        /// </summary>
        public bool Impersonate()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (!new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
            {
                log.Warn("No administrator rights for " + identity.Name);
                return false;
            }
            context = identity.Impersonate();
            return true;
        }

        /// <summary>
        /// Undoes a held impersonation; does nothing when none is held.
        /// </summary>
        public void Deimpersonate()
        {
            if (context != null)
            {
                context.Undo();
                context = null;
            }
        }
    }
}
