/*
 * Flags enum of device status update errors: None zero, NotFound one bit.
 */
using System;

namespace Velnotec.Backend.Sdk.Errors;
[Flags]
public enum UpdateDeviceStatusError
{
	None = 0b0000_0000,
	NotFound = 0b0000_0001,
}
