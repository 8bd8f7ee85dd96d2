using System;

namespace Velnotec.Backend.Sdk.Errors;
/// <summary>
/// Possible errors when creating a user.
/// </summary>
[Flags]
public enum CreateUserError
{
	/// <summary>
	/// Zero means the user was created.
	/// </summary>
	None = 0b0000_0000,
	/// <summary>
	/// There is another stored user with the same e-mail.
	/// </summary>
	DuplicateEmail = 0b0000_0001,
}
