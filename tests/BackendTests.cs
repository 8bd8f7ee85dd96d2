/*
 * Checks that AddVelnotecDb lets the container resolve the caller's own IVelnotecDb type, built
 * with the very configuration dictionary passed in, and that every resolve from the provider gives
 * the same instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Velnotec.Backend.Sdk.Extensions;
using Velnotec.Backend.Sdk.Interfaces.DataStorage;

namespace Velnotec.Tests;

public class BackendTests
{
    /// <summary>
    /// The backend's own storage, as a caller of the library writes it.
    /// </summary>
    class CallersDb(Dictionary<string, object> configuration) : IVelnotecDb
    {
        public Dictionary<string, object> Configuration { get; } = configuration;
        /// <summary>
        /// The test reads only Configuration, so the other storage areas just give null.
        /// </summary>
        public IDevicesDb Devices => null!;
        public IDevicesLogsDb DevicesLogs => null!;
        public ISubscriptionsDb Subscriptions => null!;
        public IUsersDb Users => null!;
        public ILogsDB Logs => null!;
        public INotifiableDevicesDb NotifiableDevices => null!;
        public ISecurityAttributesDb SecurityAttributes { get; set; } = null!;
    }

    [Fact]
    public void AddVelnotecDb_ResolvesOneCallersDbWithItsConfiguration()
    {
        var configuration = new Dictionary<string, object> { ["connection"] = "local" };
        using var provider = new ServiceCollection().AddVelnotecDb<CallersDb>(configuration).BuildServiceProvider();

        var db = Assert.IsType<CallersDb>(provider.GetRequiredService<IVelnotecDb>());
        Assert.Same(configuration, db.Configuration);
        // The second resolve must return the same object, so the registration shares one instance
        // instead of building one per request.
        Assert.Same(db, provider.GetRequiredService<IVelnotecDb>());
    }
}
