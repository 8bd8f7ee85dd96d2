/*
 * Storage contract for a user's devices: registration, status and full updates, lookup, listing
 * and removal, plus pairing data stored under a pairing ID. Every device operation takes the user
 * ID alongside the device ID, while pairing data is read back by pairing ID alone.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

public interface IDevicesDb
{
	public Task<Device> RegisterDeviceAsync(Guid deviceId, Guid userId, string deviceName, DeviceStatus deviceStatus, DateTimeOffset time, string customName);
	public Task<Device> UpdateDeviceStatusAsync(Guid deviceId, Guid userId, string deviceName, DeviceStatus? deviceStatus, DateTimeOffset? time, OnlineStatus? onlineStatus, string connectionId);
	public Task RemoveDeviceAsync(Guid deviceId, Guid userId);
	/// <summary>
	/// The listing takes an optional continuation token giving the paging position.
	/// </summary>
	public Task<IEnumerable<Device>> GetUserDevicesAsync(Guid userId, string continuationToken = null);
	public Task<Device> GetDeviceAsync(Guid deviceId, Guid userId);
	public Task<Device> UpdateDeviceAsync(Device device, Guid userId);
	public Task StoreDevicePairingInfoAsync(Guid pairingId, string data, Guid userId);
	public Task<string> GetDevicePairingInfoAsync(Guid pairingId);
}
