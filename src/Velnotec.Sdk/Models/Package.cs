/*
 * Describes a purchasable plan by looking up its store product identifier in a fixed static table
 * of display name, billing duration and entitlement flags, and exposes the result through bindable
 * properties. The identifier picks the table row, so Name, Duration and the entitlement members
 * read shared static data rather than per-instance values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Interfaces;
using Velnotec.Sdk.Resources;
using System.Collections.ObjectModel;

using static Velnotec.Sdk.Enums.Entitlements;

namespace Velnotec.Sdk.Models;


[ObservableObject]
public partial class Package : INameable
{
    [ObservableProperty]
    private string localizedPrice;

    /// <summary>
    /// Each lookup property throws KeyNotFoundException when platform_product_identifier is not one
    /// of the table's keys.
    /// </summary>
    public Entitlements entitlements => offerings[platform_product_identifier].Entitlements;
    public string identifier { get; set; }
    public string platform_product_identifier { get; set; }
    public ObservableCollection<EntitlementDetails> EntitlementsDetails {
        get {
            // A new collection is built on every get, so changes a caller makes to it are not
            // kept.
            ObservableCollection<EntitlementDetails> result = new();

            foreach (var entitlement in ((Entitlements[])Enum.GetValues(typeof(Entitlements)))
                .OrderBy(t => (ulong)t))
            {
                // Zero is skipped because HasFlag(0) is true for any value; otherwise each named
                // value whose bits are all set in the plan is kept, lowest value first.
                if ((ulong)entitlement == 0 || !entitlements.HasFlag(entitlement))
                    continue;

                result.Add(new(entitlement));
            }

            return result;
        }
    }
    public string Name => offerings[platform_product_identifier].DisplayName;
    public Durations Duration => offerings[platform_product_identifier].Duration;


    private record struct intermPackage(string DisplayName, Durations Duration, Entitlements Entitlements);

    /// <summary>
    /// Several keys share identical rows, so for example velnotec_gold and velnotec_gold_monthly
    /// resolve to the same name, monthly duration and flags.
    /// </summary>
    private static readonly Dictionary<string, intermPackage> offerings = new() {
        { "velnotec_gold",            new (SharedUiTexts.GoldPlanName, Durations.Month, devices_unlimited | locks_unlimited | panics_unlimited | history_90_days | lock_all_devices | panic_all_devices | shutdowns_unlimited | reboots_unlimited )},
        { "velnotec_silver",          new (SharedUiTexts.SilverPlanName, Durations.Month, devices_unlimited | locks_unlimited | panics_free | history_30_days | shutdowns_free | reboots_free )},

        { "velnotec_gold_monthly",    new (SharedUiTexts.GoldPlanName, Durations.Month, devices_unlimited | locks_unlimited | panics_unlimited | history_90_days | lock_all_devices | panic_all_devices | shutdowns_unlimited | reboots_unlimited )},
        { "velnotec_silver_monthly",  new (SharedUiTexts.SilverPlanName, Durations.Month, devices_unlimited | locks_unlimited | panics_free | history_30_days | shutdowns_free | reboots_free )},

        { "velnotec_g01",             new ("Gold (DPO Offer)", Durations.Year, devices_unlimited | locks_unlimited | panics_unlimited | history_90_days | lock_all_devices | panic_all_devices | shutdowns_unlimited | reboots_unlimited )},
        { "velnotec_g01_dpo",         new ("Gold (DPO Offer)", Durations.Year, devices_unlimited | locks_unlimited | panics_unlimited | history_90_days | lock_all_devices | panic_all_devices | shutdowns_unlimited | reboots_unlimited )}
    };
}
