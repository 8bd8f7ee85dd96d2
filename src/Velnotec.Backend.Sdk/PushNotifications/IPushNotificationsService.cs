/*
 * Per-platform sender contract: CanSendToOperatingSystem reports the single DeviceOperatingSystem
 * an implementation serves, and each send method returns a sequence of PushNotificationResult
 * values instead of a bare Task.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;

namespace Velnotec.Backend.Sdk.PushNotifications;

public interface IPushNotificationsService
{
	DeviceOperatingSystem CanSendToOperatingSystem { get; }
	Task<IEnumerable<PushNotificationResult>> SendDeviceIdleNotificationAsync(IEnumerable<NotifiableDevice> destinations, Device device);
	Task<IEnumerable<PushNotificationResult>> SendDeviceUnlockedNotificationAsync(IEnumerable<NotifiableDevice> destinations, Device device);
	Task<IEnumerable<PushNotificationResult>> SendAppUnusedNotification3DaysIdleAsync(IEnumerable<NotifiableDevice> destinations);
	Task<IEnumerable<PushNotificationResult>> SendAppUnusedNotification7DaysIdleAsync(IEnumerable<NotifiableDevice> destinations);
}
