/*
 * Contract for delivering a challenge code to the user the identifier addresses.
 */
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.ExternalClients;

public interface IExternalCommunicationClient
{
	public Task SendChallengeCodeAsync(string userIdentifier, string challengeCode);
}
