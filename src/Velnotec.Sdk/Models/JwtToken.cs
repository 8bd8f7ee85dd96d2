/*
 * Holds the token fields with their snake_case names.
 */
namespace Velnotec.Sdk.Models;

public class JwtToken
{
    public string token_type { get; set; }
    public string access_token { get; set; }
    public object expires_in { get; set; }
    public string refresh_token { get; set; }

    /// <summary>
    /// Parses the string form of expires_in; if parsing throws, it falls back to an unboxing cast.
    /// </summary>
    public int token_expiry
    {
        get
        {
            try
            {
                return int.Parse(expires_in.ToString());
            }
            catch
            {
                return (int)expires_in;
            }
        }
    }
}
