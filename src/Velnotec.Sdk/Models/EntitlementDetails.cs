/*
 * Turns one value of the Entitlements enum into an observable model holding that value, the group
 * it belongs to and a numeric allowance. The constructor does all the work in a single switch.
 * Afterwards the object only exposes its state as bindable properties, and Description is
 * recomputed from the entitlement and announced whenever that entitlement changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Extensions;

namespace Velnotec.Sdk.Models;

/// <summary>
/// Classe base para Model de detalhes individuais de cada <see cref="EntitlementGroup"/> disponível no Velnotec
/// </summary>
[ObservableObject]
public partial class EntitlementDetails
{
    /// <summary>
    /// Compara as propriedades de entitlements com os possíveis <see cref="Enums.Entitlements"/>
    /// Atribui os valores possíveis para o <see cref="Entitlement"/> e <see cref="EntitlementCount"/>
    /// </summary>
    /// <param name="entitlement">Entitlement para analisar e converter</param>
    public EntitlementDetails(Enums.Entitlements entitlement)
    {
        // Any exception raised in this block is caught and dropped. The object then keeps whatever
        // was assigned before the failure, and the constructor does not throw from this body.
        try
        {
            // This goes through the generated property rather than the field, so the setter raises
            // change notifications for Entitlement and, through NotifyPropertyChangedFor, for
            // Description.
            Entitlement = entitlement;

            #region Converte os detalhes do Entitlement
            // Each case sets the group through its property but writes the count straight to the
            // backing field, so no change notification is raised for EntitlementCount during
            // construction.
            switch (Entitlement)
            {
                // Every _unlimited case uses long.MaxValue as its count. For example,
                // locks_unlimited gives group Locks with a count of 9,223,372,036,854,775,807.
                case Enums.Entitlements.locks_unlimited:
                    EntitlementGroup = EntitlementGroup.Locks;
                    entitlementCount = long.MaxValue;
                    break;
                case Enums.Entitlements.panics_unlimited:
                    EntitlementGroup = EntitlementGroup.Panics;
                    entitlementCount = long.MaxValue;
                    break;
                // Entitlements placed in the NonCountable group get a null count instead of a
                // number, so code reading EntitlementCount must handle the nullable value.
                case Enums.Entitlements.lock_all_devices:
                    EntitlementGroup = EntitlementGroup.NonCountable;
                    entitlementCount = null;
                    break;
                case Enums.Entitlements.panic_all_devices:
                    EntitlementGroup = EntitlementGroup.NonCountable;
                    entitlementCount = null;
                    break;
                // The history counts are multiples of 86,400: 259200 = 3 × 86,400, 2592000 = 30 ×
                // 86,400 and 7776000 = 90 × 86,400. They match the day count in each name when
                // read as seconds.
                case Enums.Entitlements.history_3_days:
                    EntitlementGroup = EntitlementGroup.History;
                    entitlementCount = 259200;
                    break;
                case Enums.Entitlements.history_30_days:
                    EntitlementGroup = EntitlementGroup.History;
                    entitlementCount = 2592000;
                    break;
                case Enums.Entitlements.history_90_days:
                    EntitlementGroup = EntitlementGroup.History;
                    entitlementCount = 7776000;
                    break;
                case Enums.Entitlements.browser_history_clear_unlimited:
                    EntitlementGroup = EntitlementGroup.Browser;
                    entitlementCount = long.MaxValue;
                    break;
                case Enums.Entitlements.notifications_on_unlock_unlimited:
                    EntitlementGroup = EntitlementGroup.Notifications;
                    entitlementCount = long.MaxValue;
                    break;
                case Enums.Entitlements.devices_unlimited:
                    EntitlementGroup = EntitlementGroup.Devices;
                    entitlementCount = long.MaxValue;
                    break;
                // The free tiers get small fixed counts: 5 locks, 2 panics, 1 browser history
                // clear, 2 shutdowns and 2 reboots.
                case Enums.Entitlements.locks_free:
                    EntitlementGroup = EntitlementGroup.Locks;
                    entitlementCount = 5;
                    break;
                case Enums.Entitlements.panics_free:
                    EntitlementGroup = EntitlementGroup.Panics;
                    entitlementCount = 2;
                    break;
                case Enums.Entitlements.browser_history_clear_free:
                    EntitlementGroup = EntitlementGroup.Browser;
                    entitlementCount = 1;
                    break;
                case Enums.Entitlements.shutdowns_free:
                    EntitlementGroup = EntitlementGroup.Shutdowns;
                    entitlementCount = 2;
                    break;
                case Enums.Entitlements.shutdowns_unlimited:
                    EntitlementGroup = EntitlementGroup.Shutdowns;
                    entitlementCount = long.MaxValue;
                    break;
                case Enums.Entitlements.reboots_free:
                    EntitlementGroup = EntitlementGroup.Reboots;
                    entitlementCount = 2;
                    break;
                case Enums.Entitlements.reboots_unlimited:
                    EntitlementGroup = EntitlementGroup.Reboots;
                    entitlementCount = long.MaxValue;
                    break;
                // A value with no matching case leaves EntitlementGroup at its default enum value
                // and the count at null.
                default:
                    break;
            }
            #endregion
        }
        catch
        {
            // Do nothing...
        }
    }

    #region Entitlement

    /// <summary>
    /// Entitlement disponível no Velnotec
    /// </summary>
    public Enums.EntitlementGroup EntitlementGroup { get; set; }

    /// <summary>
    /// Entitlement em string
    /// </summary>
    public string Description => entitlement.GetLocalizedDescription();

    /// <summary>
    /// Entitlement que será analisado
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Description))]
    Enums.Entitlements entitlement;

    /// <summary>
    /// Quantidade de cada <see cref="Entitlement"/>
    /// </summary>
    [ObservableProperty]
    long? entitlementCount;
    #endregion
}
