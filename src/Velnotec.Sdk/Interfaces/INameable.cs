/*
 * Exposes a read-only string Name for any type that has one.
 */
namespace Velnotec.Sdk.Interfaces;

public interface INameable
{
	string Name { get; }
}
