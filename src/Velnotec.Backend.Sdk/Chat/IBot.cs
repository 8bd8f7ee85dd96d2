/*
 * Declares an empty internal class in the chat namespace, with no members.
 */
namespace Velnotec.Backend.Sdk.Chat;
class IBot
{
}
