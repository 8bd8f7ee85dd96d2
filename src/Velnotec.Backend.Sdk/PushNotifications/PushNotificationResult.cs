/*
 * Pairs a notifiable device with the sending status reported for it; the constructor's
 * notificationResult argument is stored in Status.
 */
using Velnotec.Sdk.Models;


namespace Velnotec.Backend.Sdk.PushNotifications;

public class PushNotificationResult
{
	public PushNotificationResult(NotifiableDevice notifiableDevice, PushNotificationSendingStatus notificationResult)
	{
		NotifiableDevice = notifiableDevice;
		Status = notificationResult;
	}

	public NotifiableDevice NotifiableDevice { get; set; }
	public PushNotificationSendingStatus Status { get; set; }
}
