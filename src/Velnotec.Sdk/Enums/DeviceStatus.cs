/*
 * Device lock state numbered from 1, so the default 0 matches no member.
 */
namespace Velnotec.Sdk.Enums;

public enum DeviceStatus
{
	Locked = 1,

	Unlocked = 2,

	Unknown = 3,
}
