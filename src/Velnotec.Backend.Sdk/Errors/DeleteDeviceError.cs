/*
 * Flags enum of device deletion errors: None is zero, NotFound one bit.
 */
using System;

namespace Velnotec.Backend.Sdk.Errors;

[Flags]
public enum DeleteDeviceError
{
	None = 0b0000_0000,

	NotFound = 0b0000_0001,
}
