/*
 * Bundles the user's first and last name with authentication and connection flags into one object
 * that can be passed around and changed later.
 */
namespace Velnotec.Sdk.Models;

public class InternalComms
{
    /// <summary>
    /// The four boolean arguments are positional, so swapping their order silently swaps the flags.
    /// </summary>
    public InternalComms(string firstName, string lastName, bool isAuthenticated, bool isAuthenticating, bool connected, bool connecting)
    {
        FirstName = firstName;
        LastName = lastName;
        IsAuthenticated = isAuthenticated;
        IsAuthenticating = isAuthenticating;
        Connected = connected;
        Connecting = connecting;
    }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool IsAuthenticated { get; set; }
    public bool IsAuthenticating { get; set; }
    public bool Connected { get; set; }
    public bool Connecting { get; set; }
}
