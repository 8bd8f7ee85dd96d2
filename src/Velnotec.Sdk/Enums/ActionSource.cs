/*
 * Where an action was started; Auto's value 3 equals the InApp and Notification bits combined.
 */
namespace Velnotec.Sdk.Enums;

public enum ActionSource
{
	None = 0,

	InApp = 1 << 0,

	Notification = 1 << 1,

	Auto = 3
}
