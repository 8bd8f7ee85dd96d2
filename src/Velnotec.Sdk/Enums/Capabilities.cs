/*
 * Flag set of device features, one ulong bit each, using bits 0 through 6.
 */
namespace Velnotec.Sdk.Enums;

[Flags]
public enum Capabilities : ulong
{
	None = 0UL,
	Lock = 1UL << 0,
	Panic = 1UL << 1,
	Reboot = 1UL << 2,
	Shutdown = 1UL << 3,
	UiBase = 1UL << 4,
	AdvancedIdleReporting = 1UL << 5,
	AutoProcessTerminate = 1UL << 6,
}
