/*
 * Records a device's status at a point in time, with the status serialized as its enum name
 * string.
 */
using System.Text.Json.Serialization;
using Velnotec.Sdk.Enums;

namespace Velnotec.Sdk.Models;

public class DeviceLog
{
    public Guid Id { get; set; }
    public Guid DeviceId { get; set; }
    public DateTimeOffset Time { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DeviceStatus Status { get; set; }

    public long ttl { get; set; }

    [JsonIgnore]
    public string DisplayTime
    {
        get
        {
            var displayTime = Time.ToLocalTime().ToString();
            // Removes the last seven characters of the culture-dependent local time string, so the
            // result follows the current culture's format.
            return displayTime.Substring(0, displayTime.Length - 7);
        }
    }
}
