/*
 * Checks that the installer's only ServiceInstaller registers the service as "TransServer
 * Service", the name the Service class reports, uses that name for display name and description,
 * and starts automatically.
 */
using System.Linq;
using System.ServiceProcess;
using Elysium.TransServer.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InstallerTests
{
    [Fact]
    public void InstallerNamesMatchTheService()
    {
        string serviceName = new Service().ServiceName;
        ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal("TransServer Service", serviceName);
        Assert.Equal(serviceName, installer.ServiceName);
        Assert.Equal(serviceName, installer.DisplayName);
        Assert.Equal(serviceName, installer.Description);
        Assert.Equal(ServiceStartMode.Automatic, installer.StartType);
    }
}
