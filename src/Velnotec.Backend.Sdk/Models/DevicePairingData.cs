/*
 * Pairing payload whose Id and Data are both marked Required for validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Velnotec.Backend.Sdk.Models;

public class DevicePairingData
{
	[Required]
	public Guid Id { get; set; }
	[Required]
	public string Data { get; set; }
}
