// Stand-in for the Windows Service Control Manager, which is not on this machine. The services are
// the lines of services.txt in the working directory: service name, display name and status name,
// separated by tabs. Start and Stop write the new status back into the file.
using System.Collections.Generic;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused
    }

    public class ServiceController
    {
        private const string FileName = "services.txt";

        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            foreach (string[] fields in ReadFile())
            {
                services.Add(new ServiceController { ServiceName = fields[0], DisplayName = fields[1], Status = Parse(fields[2]) });
            }
            return services.ToArray();
        }

        public void Refresh()
        {
            foreach (string[] fields in ReadFile())
            {
                if (fields[0] == ServiceName)
                {
                    Status = Parse(fields[2]);
                }
            }
        }

        /// <summary>
        /// Writes Running straight into services.txt and leaves this object's Status as it was
        /// until Refresh; the real Start only asks the Service Control Manager, and the service
        /// usually passes through StartPending.
        /// </summary>
        public void Start()
        {
            WriteStatus(ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Likewise writes Stopped at once, with no StopPending.
        /// </summary>
        public void Stop()
        {
            WriteStatus(ServiceControllerStatus.Stopped);
        }

        private void WriteStatus(ServiceControllerStatus status)
        {
            List<string> lines = new List<string>();
            foreach (string[] fields in ReadFile())
            {
                if (fields[0] == ServiceName)
                {
                    fields[2] = status.ToString();
                }
                lines.Add(string.Join("\t", fields));
            }
            File.WriteAllLines(FileName, lines);
        }

        private static List<string[]> ReadFile()
        {
            List<string[]> services = new List<string[]>();
            if (File.Exists(FileName))
            {
                foreach (string line in File.ReadAllLines(FileName))
                {
                    if (line.Length > 0)
                    {
                        services.Add(line.Split('\t'));
                    }
                }
            }
            return services;
        }

        private static ServiceControllerStatus Parse(string status)
        {
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), status);
        }
    }
}
