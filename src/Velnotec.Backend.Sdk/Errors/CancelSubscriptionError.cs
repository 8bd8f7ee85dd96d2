using System;

namespace Velnotec.Backend.Sdk.Errors;
/// <summary>
/// Possible errors when canceling a subscription.
/// </summary>
[Flags]
public enum CancelSubscriptionError
{
	/// <summary>
	/// Zero means the cancellation went through.
	/// </summary>
	None = 0b0000_0000,
	NoActiveSubscription = 0b0000_0001,
}
