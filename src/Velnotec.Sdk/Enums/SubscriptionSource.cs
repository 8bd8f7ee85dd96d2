/*
 * Byte-sized origin of a subscription: None 0, Apple 1, Google 2.
 */
namespace Velnotec.Sdk.Enums;

public enum SubscriptionSource : byte
{
	None = 0,
	Apple = 1,
	Google = 2
}
