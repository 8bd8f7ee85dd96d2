/*
 * Event kinds with a long underlying type, numbered 0 through 3.
 */
namespace Velnotec.Sdk.Enums;

public enum Event : long
{
	PageView,
	SessionStart,
	SessionEnd,
	ButtonClick
}
