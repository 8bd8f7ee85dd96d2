/*
 * Gathers the separate storage contracts behind one entry point; each store is read-only except
 * SecurityAttributes, which also has a setter.
 */
using Velnotec.Backend.Sdk.Interfaces.DataStorage;
using Velnotec.Sdk.Interfaces;


namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

public interface IVelnotecDb
{
	public IDevicesDb Devices { get; }
	public IDevicesLogsDb DevicesLogs { get; }
	public ISubscriptionsDb Subscriptions { get; }
	public IUsersDb Users { get; }
	public ILogsDB Logs { get; }
	public INotifiableDevicesDb NotifiableDevices { get; }
	public ISecurityAttributesDb SecurityAttributes { get; set; }
}
