/*
 * Ticket priority levels numbered from 1, so the default value 0 names no member.
 */
namespace Velnotec.Backend.Sdk.Enums;

public enum SupportTicketPriority
{
	Low=1,
	Normal=2,
	High=3,
	Emergency=4
}
