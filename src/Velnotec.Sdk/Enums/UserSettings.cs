/*
 * Per-user on/off preferences packed into a long as nine flags on bits 0 to 8; enabling
 * IdleNotifications and UnlockNotifications gives 2 + 8 = 10, while AllOff is 0.
 */
using Velnotec.Sdk.Resources;
using Velnotec.Sdk.Extensions;

namespace Velnotec.Sdk.Enums;

[Flags]
public enum UserSettings : long
{
	AllOff = 0L,

	InAppReviewPrompt = 1L << 0,
	IdleNotifications = 1L << 1,
	RepeatIdleNotifications = 1L << 2,
	UnlockNotifications = 1L << 3,
	StatisticsEmails = 1L << 4,
	OffersEmails = 1L << 5,
	SignoutWarningNotification3DaysInactive = 1L << 6,
	SignoutWarningNotification7DaysInactive = 1L << 7,
	SignoutWarningNotification10DaysInactive = 1L << 8,
}
