/*
 * Flags enum for subscription updates whose only member, None, is zero.
 */
using System;

namespace Velnotec.Backend.Sdk.Errors;
[Flags]
public enum UpdateSubscriptionError
{
	None = 0b0000_0000,
}
