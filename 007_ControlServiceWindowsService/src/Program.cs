/*
 * Entry point of the service process. It makes sure an AdminGUI folder, and a Help folder inside
 * it, exist beside the executable. It then makes AdminGUI the current directory and hands a
 * ControlService to the service controller.
 */
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace ControlService.WindowsService
{
    internal static class Program
    {
        private static void Main()
        {
            var servicesToRun = new System.ServiceProcess.ServiceBase[] {new ControlService()};

            var serviceDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
                                   Path.DirectorySeparatorChar + "AdminGUI";
            if (!Directory.Exists(serviceDirectory))
            {
                Directory.CreateDirectory(serviceDirectory);
            }

            var helpDirectory = Path.Combine(serviceDirectory, "Help");
            if (!Directory.Exists(helpDirectory))
            {
                Directory.CreateDirectory(helpDirectory);
            }

            // Relative paths used later in the process resolve against AdminGUI, so this must be
            // set before ServiceBase.Run.
            System.Environment.CurrentDirectory = serviceDirectory;

            System.ServiceProcess.ServiceBase.Run(servicesToRun);
        }
    }
}
