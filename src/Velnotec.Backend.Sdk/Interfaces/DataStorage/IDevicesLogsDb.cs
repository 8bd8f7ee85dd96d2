/*
 * Storage contract for a device's status history: paged reads by continuation token, appending a
 * status change with a retention in seconds, and deleting the whole history.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;

using System;
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

public interface IDevicesLogsDb
{
	public Task<PagedData<DeviceLog>> GetDeviceLogsAsync(Guid deviceId, string continuationToken = null);
	public Task LogDeviceStatusChange(Guid deviceId, DeviceStatus deviceStatus, DateTimeOffset time, long retentionInSeconds);
	public Task DeleteDeviceStatusHistory(Guid deviceId);
}
