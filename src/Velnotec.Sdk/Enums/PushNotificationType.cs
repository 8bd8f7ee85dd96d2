/*
 * Push message kinds; None is value 2, so the default 0 is DeviceStatusChanged.
 */
namespace Velnotec.Sdk.Enums;

public enum PushNotificationType
{
	DeviceStatusChanged,
	DeviceUnlocked,
	None,
	DeviceAdded,
	DeviceRemoved,
	ShowReviewDialog,
	DeviceIdle
}
