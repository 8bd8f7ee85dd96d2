/*
 * Describes a device that can receive notifications, with a token, a language that defaults to
 * "en" and an operating system.
 */
using Velnotec.Sdk.Enums;

namespace Velnotec.Sdk.Models;

public class NotifiableDevice
{
    /// <summary>
    /// Id is only an alias for InstallationId and cannot be set separately.
    /// </summary>
    public System.Guid Id => InstallationId;
    public Guid InstallationId { get; set; }
    public string Token { get; set; }
    public string Language { get; set; } = "en";
    public Guid OwnerUserId { get; set; }
    public DeviceOperatingSystem OperatingSystem { get; set; }
}
