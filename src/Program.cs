/*
 * Entry point that hands one IDEEService instance to ServiceBase.Run, which blocks while the
 * service runs.
 */
using System.ServiceProcess;

namespace IDEEService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new IDEEService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
