/*
 * Categories numbered 0 through 8, from Devices to Reboots, in declaration order.
 */
namespace Velnotec.Sdk.Enums;

public enum EntitlementGroup
{
	Devices,
	Locks,
	Panics,
	History,
	Browser,
	Notifications,
	NonCountable,
	Shutdowns,
	Reboots
}
