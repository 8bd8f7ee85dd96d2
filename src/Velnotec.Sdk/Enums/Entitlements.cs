/*
 * Flag set of plan entitlements stored as a ulong; every member except None carries a
 * LocalizedEnum attribute naming the SharedUiTexts resource of the same name for its display text.
 * Several features come in free and unlimited pairs on adjacent bits, with unused bit ranges
 * between groups, so a combination such as locks_free | panics_free is 2 + 128 = 130.
 */
using Velnotec.Sdk.Extensions;
using Velnotec.Sdk.Resources;

namespace Velnotec.Sdk.Enums;

[Flags]
public enum Entitlements : ulong
{
	/// <summary>
	/// None has no display attribute and means no entitlement bits are set.
	/// </summary>
	None = 0UL,

	[LocalizedEnum(nameof(SharedUiTexts.devices_unlimited), NameResourceType = typeof(SharedUiTexts))]
	devices_unlimited = 1UL << 0,
	

	[LocalizedEnum(nameof(SharedUiTexts.locks_free), NameResourceType = typeof(SharedUiTexts))]
	locks_free = 1UL << 1,

	[LocalizedEnum(nameof(SharedUiTexts.locks_unlimited), NameResourceType = typeof(SharedUiTexts))]
	locks_unlimited = 1UL << 2,
	

	[LocalizedEnum(nameof(SharedUiTexts.panics_free), NameResourceType = typeof(SharedUiTexts))]
	panics_free = 1UL << 7,
	[LocalizedEnum(nameof(SharedUiTexts.panics_unlimited), NameResourceType = typeof(SharedUiTexts))]
	panics_unlimited = 1UL << 8,


	/// <summary>
	/// History levels use three adjacent bits, 13 to 15, one per retention length.
	/// </summary>
	[LocalizedEnum(nameof(SharedUiTexts.history_3_days), NameResourceType = typeof(SharedUiTexts))]
	history_3_days = 1UL << 13,

	[LocalizedEnum(nameof(SharedUiTexts.history_30_days), NameResourceType = typeof(SharedUiTexts))]
	history_30_days = 1UL << 14,

	[LocalizedEnum(nameof(SharedUiTexts.history_90_days), NameResourceType = typeof(SharedUiTexts))]
	history_90_days = 1UL << 15,

	[LocalizedEnum(nameof(SharedUiTexts.browser_history_clear_free), NameResourceType = typeof(SharedUiTexts))]
	browser_history_clear_free = 1UL << 20,

	[LocalizedEnum(nameof(SharedUiTexts.browser_history_clear_unlimited), NameResourceType = typeof(SharedUiTexts))]
	browser_history_clear_unlimited = 1UL << 21,

	/// <summary>
	/// lock_all_devices and panic_all_devices are single flags with no free or unlimited pair.
	/// </summary>
	[LocalizedEnum(nameof(SharedUiTexts.lock_all_devices), NameResourceType = typeof(SharedUiTexts))]
	lock_all_devices = 1UL << 26,
	[LocalizedEnum(nameof(SharedUiTexts.panic_all_devices), NameResourceType = typeof(SharedUiTexts))]
	panic_all_devices = 1UL << 27,

	[LocalizedEnum(nameof(SharedUiTexts.notifications_on_unlock_unlimited), NameResourceType = typeof(SharedUiTexts))]
	notifications_on_unlock_unlimited = 1UL << 28,

	[LocalizedEnum(nameof(SharedUiTexts.shutdowns_free), NameResourceType = typeof(SharedUiTexts))]
	shutdowns_free = 1UL << 29,
	[LocalizedEnum(nameof(SharedUiTexts.shutdowns_unlimited), NameResourceType = typeof(SharedUiTexts))]
	shutdowns_unlimited = 1UL << 30,

	[LocalizedEnum(nameof(SharedUiTexts.reboots_free), NameResourceType = typeof(SharedUiTexts))]
	reboots_free = 1UL << 31,
	/// <summary>
	/// Bit 32 is 4,294,967,296, beyond 32 bits, so it only fits because the enum is based on ulong.
	/// </summary>
	[LocalizedEnum(nameof(SharedUiTexts.reboots_unlimited), NameResourceType = typeof(SharedUiTexts))]
	reboots_unlimited = 1UL << 32,
}
