using System.ServiceProcess;
using System.Configuration.Install;
namespace Weltavex.Agent
{
    /// <summary>
    /// RunInstaller lets installutil find this class and register the service.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        public ServiceInstaller()
        {
            ServiceProcessInstaller ProcessInstaller = new ServiceProcessInstaller();
            System.ServiceProcess.ServiceInstaller Installer = new System.ServiceProcess.ServiceInstaller();

            // The service runs under the LocalSystem account.
            ProcessInstaller.Account = ServiceAccount.LocalSystem;
            // This name identifies the installed service.
            Installer.ServiceName = "Weltavex.Agent";
            Installers.Add( Installer );
            Installers.Add( ProcessInstaller );
        }
    }
}
