/*
 * Swipe direction shown, with None last at value 2.
 */
namespace Velnotec.Sdk.Enums;

public enum VisibleSwipeDirection
{
	Left, Right, None
}
