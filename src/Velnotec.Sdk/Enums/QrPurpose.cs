/*
 * Reasons for a QR code, numbered from 1, so 0 is unnamed.
 */
namespace Velnotec.Sdk.Enums;

public enum QrPurpose
{
	LinkPcToAccount = 1,
	AddPcToEnterpriseAccount = 2,
}
