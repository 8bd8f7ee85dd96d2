/*
 * Exposes a read-only Guid Id for types identified by one.
 */
namespace Velnotec.Sdk.Interfaces
{
	public interface IIdentifiable
	{
		Guid Id { get; }
	}
}
