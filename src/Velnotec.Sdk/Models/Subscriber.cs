/*
 * Declares classes whose snake_case property names mirror the JSON of a subscriber lookup, with
 * entitlements and subscriptions keyed by string identifiers.
 */
namespace Velnotec.Sdk.Models;

public class SubscriberResponse
{
    public DateTimeOffset request_date { get; set; }
    public long request_date_ms { get; set; }
    public Subscriber subscriber { get; set; }
}

public class Subscriber
{
    public Dictionary<string, Entitlement> entitlements { get; set; }
    public DateTimeOffset first_seen { get; set; }
    public DateTimeOffset last_seen { get; set; }
    public string management_url { get; set; }
    public Non_Subscriptions non_subscriptions { get; set; }
    public string original_app_user_id { get; set; }
    public object original_application_version { get; set; }
    public object original_purchase_date { get; set; }
    public Other_Purchases other_purchases { get; set; }
    public Dictionary<string, SubscriptionDetails> subscriptions { get; set; }
}

public class Entitlement
{
    public DateTimeOffset expires_date { get; set; }
    public DateTimeOffset? grace_period_expires_date { get; set; }
    /// <summary>
    /// Uses the grace period date whenever it is present, even if it is earlier than expires_date,
    /// and otherwise uses expires_date.
    /// </summary>
    public DateTimeOffset Expiry => grace_period_expires_date == null ? expires_date : grace_period_expires_date.Value;
    public string product_identifier { get; set; }
    public DateTimeOffset purchase_date { get; set; }
}

/// <summary>
/// Declares no members, so only whether the object is present is recorded.
/// </summary>
public class Non_Subscriptions
{
}

/// <summary>
/// Like Non_Subscriptions, it holds no fields.
/// </summary>
public class Other_Purchases
{
}
