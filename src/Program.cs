/*
 * Entry point that hands a single Service instance to ServiceBase.Run, which blocks while the
 * service control manager drives its start and stop.
 */
using System.ServiceProcess;

namespace Elysium.TransServer.Service
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[]
            {
                new Service()
            };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }
    }
}
