/*
 * Holds a subscription's purchase, expiry and store values as settable properties, and derives one
 * effective expiry date that prefers the grace-period end over the regular expiry.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Velnotec.Sdk.Models;

[ObservableObject]
public partial class SubscriptionDetails
{
    public DateTimeOffset Expiry
    {
        get
        {
            // A set grace date wins even when it is earlier than expires_date, because the two are
            // never compared. When the grace date is null, expires_date is returned as is.
            if (grace_period_expires_date.HasValue)
            {
                return grace_period_expires_date.Value;
            }

            return expires_date;
        }
    }

    public object billing_issues_detected_at { get; set; }

    public DateTimeOffset expires_date { get; set; }

    public DateTimeOffset? grace_period_expires_date { get; set; }

    public bool is_sandbox { get; set; }

    public DateTimeOffset original_purchase_date { get; set; }

    public string ownership_type { get; set; }

    public string period_type { get; set; }

    public DateTimeOffset purchase_date { get; set; }

    public string store { get; set; }

    public object unsubscribe_detected_at { get; set; }
}
