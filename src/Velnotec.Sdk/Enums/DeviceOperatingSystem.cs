/*
 * Byte-sized platform tag: iOS is 0, Android 1, Windows 2.
 */
namespace Velnotec.Sdk.Enums;

public enum DeviceOperatingSystem : byte
{
	iOS, Android, Windows
}
