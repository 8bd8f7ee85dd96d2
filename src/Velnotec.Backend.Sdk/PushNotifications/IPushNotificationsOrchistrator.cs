/*
 * Contract for sending device-unlocked, device-idle and app-unused push messages to a set of
 * NotifiableDevice targets; the unlock and idle calls also take the Device concerned.
 */
using Velnotec.Sdk.Models;

namespace Velnotec.Backend.Sdk.PushNotifications;

public interface IPushNotificationsOrchistrator
{
	Task SendDeviceUnlockedNotificationAsync(IEnumerable<NotifiableDevice> destinations, Device device);
	Task SendDeviceIdleNotificationAsync(IEnumerable<NotifiableDevice> destinations, Device device);
	Task SendAppUnusedNotification3DaysIdleAsync(IEnumerable<NotifiableDevice> destinations);
	Task SendAppUnusedNotification7DaysIdleAsync(IEnumerable<NotifiableDevice> destinations);
}
