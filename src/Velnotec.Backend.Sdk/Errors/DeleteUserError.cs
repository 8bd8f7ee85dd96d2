using System;

namespace Velnotec.Backend.Sdk.Errors;
/// <summary>
/// Possible results when deleting a user.
/// </summary>
[Flags]
public enum DeleteUserError
{
	/// <summary>
	/// Zero means the user was deleted.
	/// </summary>
	None = 0b0000_0000,
	ActiveSubscription = 0b0000_0001,
}
