/*
 * Installer found by installation tools through RunInstaller(true); it registers the designer's
 * service and process installers.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Elysium.TransServer.Service
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            // The assembly title replaces the designer's fixed strings, so the installed name
            // matches the name Service runs under.
            serviceInstaller.Description = Version.serviceName;
            serviceInstaller.DisplayName = Version.serviceName;
            serviceInstaller.ServiceName = Version.serviceName;
        }

        private void serviceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        private void serviceProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
