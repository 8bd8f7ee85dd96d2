/*
 * Observable model of a subscription plan for UI binding. Reading DisplayName turns the plan name
 * into a localized label and sets the paid and promo flags. Entitlements is recomputed from the
 * details collection on each read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Resources;

namespace Velnotec.Sdk.Models;

[ObservableObject]
public partial class Subscription
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayName))]
    private string name;

    public string DisplayName
    {
       get
        {
            // Matching ignores case and finds substrings, and the checks run in order, so "Gold
            // Promo" yields the gold label with IsPaid true. A name that matches nothing is
            // returned as is and leaves both flags at their previous values.
            if (Name.ToLowerInvariant().Contains("gold"))
            {
                // Sets IsPaid and IsPromo through their properties, so bindings to them are told.
                IsPaid = true;
                IsPromo = false;
                return SharedUiTexts.GoldPlanName;
            }
            if (Name.ToLowerInvariant().Contains("silver"))
            {
                IsPaid = true;
                IsPromo = false;
                return SharedUiTexts.SilverPlanName;
            }
            if (Name.ToLowerInvariant().Contains("promo"))
            {
                IsPaid = false;
                IsPromo = true;
                return SharedUiTexts.PromotionalPlanName;
            }
            if (Name.ToLowerInvariant().Contains("free"))
            {
                IsPaid = false;
                IsPromo = false;
                return SharedUiTexts.FreePlanName;
            }
            return Name;
       }
    }

    [ObservableProperty]
    private bool isPromo;
    [ObservableProperty]
    private bool isPaid;
    /// <summary>
    /// Entitlements is re-announced only when the collection is replaced, not when items are added
    /// or removed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Entitlements))]
    private ObservableCollection<EntitlementDetails> entitlementsDetails;
    [ObservableProperty]
    private DateTimeOffset expiry;
    [ObservableProperty]
    private string managementUrl = "";

    public Subscription()
    {
        // Keeps the collection non-null so Entitlements can sum it. An empty collection sums to
        // the enum's zero value.
        EntitlementsDetails = [];
    }

    public Entitlements Entitlements =>
        (Entitlements)EntitlementsDetails.Sum(e => (double)e.Entitlement);
}
