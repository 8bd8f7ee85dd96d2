/*
 * Storage contract for devices that receive push notifications: registering an installation with
 * its token, operating system and language, listing a user's devices, and removing one by
 * installation ID and user ID.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

public interface INotifiableDevicesDb
{
	public Task<NotifiableDevice> RegisterNotifiableDevice(Guid userId, Guid installationId, string token, 
	                                                      DeviceOperatingSystem deviceOperatingSystem, string language);

	public Task<IEnumerable<NotifiableDevice>> GetUserNotifiableDevices(Guid userId);
	public Task RemoveNotifiableDevice(Guid installationId, Guid userId);
}
