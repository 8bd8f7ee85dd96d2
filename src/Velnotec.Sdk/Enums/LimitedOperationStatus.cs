/*
 * Byte result of a limited operation: Success 0, Failed 1, LimitReached 2.
 */
namespace Velnotec.Sdk.Enums;

public enum LimitedOperationStatus : byte
{
	Success,
	Failed,
	LimitReached
}
