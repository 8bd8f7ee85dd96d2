namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

/// <summary>
/// Storage area for subscriptions, reached through IVelnotecDb.Subscriptions.
/// </summary>
public interface ISubscriptionsDb
{
}
