/*
 * Operations numbered 0 to 3: single and all-device lock and panic.
 */
namespace Velnotec.Sdk.Enums;

public enum LimitedOperation
{
	Lock,
	LockAll,
	Panic,
	PanicAll
}
