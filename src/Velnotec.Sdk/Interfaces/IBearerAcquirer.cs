/*
 * Asynchronously supplies an access token and a refresh token as strings.
 */
namespace Velnotec.Sdk.Interfaces;

public interface IBearerAcquirer
{
	Task<string> GetTokenAsync();
	Task<string> GetRefreshTokenAsync();
}
