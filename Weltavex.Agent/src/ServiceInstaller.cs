/*
 * Found by installation tools through RunInstaller(true). It registers a service named like
 * AgentService's ServiceName, which runs under the LocalSystem account; the two names must match.
 */
using System.ServiceProcess;
using System.Configuration.Install;
namespace Weltavex.Agent
{
    [System.ComponentModel.RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        public ServiceInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            System.ServiceProcess.ServiceInstaller installer = new System.ServiceProcess.ServiceInstaller();

            processInstaller.Account = ServiceAccount.LocalSystem;
            installer.ServiceName = "Weltavex.Agent";
            Installers.Add( installer );
            Installers.Add( processInstaller );
        }
    }
}
