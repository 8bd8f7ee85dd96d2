/*
 * Flags enum of device registration errors, with one bit for reaching the subscription's device
 * limit.
 */
using System;

namespace Velnotec.Backend.Sdk.Errors;
[Flags]
public enum RegisterDeviceError
{
	None = 0b0000_0000,
	MaxDevicesInSubscription = 0b0000_0001,
}
