/*
 * Connectivity state numbered from 1, so the default 0 matches neither member.
 */
namespace Velnotec.Sdk.Enums;

public enum OnlineStatus
{
	Online = 1,
	Offline = 2,
}
