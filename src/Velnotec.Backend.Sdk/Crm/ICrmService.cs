/*
 * Contract for opening a support ticket for a user, with a priority, reporting the outcome as a
 * boolean.
 */
using Velnotec.Backend.Sdk.Enums;

using System;
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Crm;

public interface ICrmService
{
	Task<bool> OpenSupportTicketAsync(Guid userId, string userDisplayName, string email, string subject, string body, SupportTicketPriority supportTicketPriority);
}
