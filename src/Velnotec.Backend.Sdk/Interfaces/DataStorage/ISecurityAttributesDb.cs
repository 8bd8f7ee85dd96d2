/*
 * Reads a user's security attribute by e-mail and writes one back with an upsert.
 */
using Velnotec.Sdk.Models;

using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

public interface ISecurityAttributesDb
{
	public Task<SecurityAttribute> GetSecurityAttributeForUserAsync(string email);
	public Task UpsertSecurityAttributeForUserAsync(SecurityAttribute securityAttribute);
}
