/*
 * Unit tests for the client library: monthly action quotas on users, plan and entitlement parsing,
 * used one-time codes, relative-date and string helpers, list synchronisation, JSON caching under
 * prefixed keys, bearer GETs against a local HTTP listener, and small model rules. Each test
 * builds its own objects, and culture-dependent texts are read through Culture.In so the thread's
 * culture comes back afterward.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Extensions;
using Velnotec.Sdk.Interfaces;
using Velnotec.Sdk.Models;
using static Velnotec.Sdk.Enums.Entitlements;

namespace Velnotec.Tests;

static class Culture
{
    /// <summary>
    /// Sets both the formatting and the UI culture, so resource texts and number or date formats
    /// agree, and restores both in finally even when read throws.
    /// </summary>
    public static T In<T>(string name, Func<T> read)
    {
        var (before, beforeUi) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(name);
        try
        {
            return read();
        }
        finally
        {
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (before, beforeUi);
        }
    }
}

public class QuotaTests
{
    [Fact]
    public void EachLoggedActionCountsAgainstItsMonthlyLimit()
    {
        var user = new User();
        user.LogLock();
        user.LogReboot();
        user.LogShutdown();
        user.LogPanic();
        user.LogPanic();

        // Remaining is the limit minus this month's entries: 5 - 1 = 4 for each single action, and
        // 5 - 2 = 3 for the two panics.
        Assert.Equal(4, user.GetLocksRemaining(5));
        Assert.Equal(4, user.GetRebootsRemaining(5));
        Assert.Equal(4, user.GetShutdownsRemaining(5));
        Assert.Equal(3, user.GetPanicsRemaining(5));
    }

    [Fact]
    public void LastMonthDoesNotCount_AndRemainingStopsAtZero()
    {
        var now = DateTimeOffset.UtcNow;
        var user = new User();
        // An entry at exactly midnight UTC on the first of this month does not count: with a limit
        // of 2, there are still 2 left.
        user.LocksTimes.AddLast(new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero));
        Assert.Equal(2, user.GetLocksRemaining(2));

        for (var i = 0; i < 3; i++)
            user.LogLock();
        // Three locks against a limit of 2 would give -1; the result is held at 0.
        Assert.Equal(0, user.GetLocksRemaining(2));
    }

    [Fact]
    public void LoggingKeepsTheTenNewest_EvenOnANullList()
    {
        // Starting from a null list shows that logging creates the list instead of failing.
        var user = new User { LocksTimes = null! };
        for (var i = 0; i < 12; i++)
            user.LogLock();

        // Twelve logs leave ten, and the newest entry sits first, so First is never earlier than
        // Last.
        Assert.Equal(10, user.LocksTimes.Count);
        Assert.True(user.LocksTimes.First!.Value >= user.LocksTimes.Last!.Value);
    }
}

public class PlanTests
{
    [Fact]
    public void APackageShowsItsPlanNameDurationAndRightsInBitOrder()
    {
        // The product id carries both plan and period: silver gives Silver and monthly gives
        // Durations.Month.
        var package = new Package { platform_product_identifier = "velnotec_silver_monthly" };

        Assert.Equal("Silver", package.Name);
        Assert.Equal(Durations.Month, package.Duration);
        // The rights come in the ascending bit order of the Entitlements flags.
        Assert.Equal([devices_unlimited, locks_unlimited, panics_free, history_30_days, shutdowns_free, reboots_free], package.EntitlementsDetails.Select(d => d.Entitlement));
        // Index 2 is panics_free, and its description carries its count of 2.
        Assert.Equal("2 panics a month", package.EntitlementsDetails[2].Description);
    }

    /// <summary>
    /// An id that names no known plan makes Name throw KeyNotFoundException instead of giving a
    /// default.
    /// </summary>
    [Fact]
    public void AnUnknownPackageThrows()
        => Assert.Throws<KeyNotFoundException>(() => new Package { platform_product_identifier = "velnotec_platinum" }.Name);

    [Fact]
    public void SubscriptionDisplayName_ChecksGoldSilverPromoFreeInThatOrder()
    {
        // The name is checked for Gold, Silver, Promo and Free in that order, ignoring case: Gold
        // promo matches Gold first, so it counts as paid and not as promo.
        var subscription = new Subscription { Name = "Gold promo" };
        Assert.Equal("Gold", subscription.DisplayName);
        Assert.True(subscription.IsPaid);
        Assert.False(subscription.IsPromo);

        subscription.Name = "Summer PROMO";
        Assert.Equal("Promotional", subscription.DisplayName);
        Assert.False(subscription.IsPaid);
        Assert.True(subscription.IsPromo);

        // A name that matches none of the words is shown as it stands, yet counts as promo.
        subscription.Name = "Enterprise";
        Assert.Equal("Enterprise", subscription.DisplayName);
        Assert.True(subscription.IsPromo);

        // A lower-case free still gives Free, because the match ignores case.
        subscription.Name = "free";
        Assert.Equal("Free", subscription.DisplayName);
    }

    [Fact]
    public void SubscriptionRightsAreTheSumOfItsDetails()
    {
        // Entitlements is the bitwise OR of every detail's flag.
        var subscription = new Subscription { EntitlementsDetails = [new(locks_free), new(reboots_unlimited)] };

        Assert.Equal(locks_free | reboots_unlimited, subscription.Entitlements);
    }

    /// <summary>
    /// Counts depend on the kind of right: unlimited gives long.MaxValue, free locks give 5,
    /// history is in seconds (3 days x 86400 = 259200), and rights without a count, or None, give
    /// null.
    /// </summary>
    [Theory]
    [InlineData(locks_unlimited, EntitlementGroup.Locks, long.MaxValue)]
    [InlineData(locks_free, EntitlementGroup.Locks, 5L)]
    [InlineData(history_3_days, EntitlementGroup.History, 259200L)]
    [InlineData(panic_all_devices, EntitlementGroup.NonCountable, null)]
    [InlineData(None, EntitlementGroup.Devices, null)]
    public void EntitlementDetails_GroupAndCount(Entitlements entitlement, EntitlementGroup group, long? count)
    {
        var details = new EntitlementDetails(entitlement);

        Assert.Equal(group, details.EntitlementGroup);
        Assert.Equal(count, details.EntitlementCount);
    }

    /// <summary>
    /// Known flags and durations take their texts from the shared UI resources; a combination with
    /// no text of its own gives the enum's comma-separated names.
    /// </summary>
    [Fact]
    public void DescriptionsComeFromSharedUiTexts()
    {
        Assert.Equal("Unlimited locks", locks_unlimited.GetLocalizedDescription());
        Assert.Equal("Year", Durations.Year.GetLocalizedDescription());
        Assert.Equal("None", None.GetLocalizedDescription());
        Assert.Equal("locks_free, reboots_free", (locks_free | reboots_free).GetLocalizedDescription());
    }

    [Fact]
    public void TheGracePeriodWinsOverTheExpiry()
    {
        var expires = new DateTimeOffset(2026, 12, 1, 0, 0, 0, TimeSpan.Zero);
        var entitlement = new Entitlement { expires_date = expires };
        Assert.Equal(expires, entitlement.Expiry);

        entitlement.grace_period_expires_date = expires.AddDays(7);
        Assert.Equal(expires.AddDays(7), entitlement.Expiry);
        // Expiry takes the grace period date whenever one is set, even when it comes before the
        // expiry date, as the day earlier does here.
        Assert.Equal(expires.AddDays(-1), new SubscriptionDetails { expires_date = expires, grace_period_expires_date = expires.AddDays(-1) }.Expiry);
    }
}

public class SecurityTests
{
    [Fact]
    public void ConsumingACodeKeepsItFirst_AndDropsCodesOlderThanAnHour()
    {
        // Consuming a code puts it at the front and drops entries older than an hour: recent, at
        // 59 minutes, stays, and old, at 61 minutes, goes.
        var attribute = new SecurityAttribute();
        attribute.UsedTotps.AddLast(new KeyValuePair<string, DateTimeOffset>("recent", DateTimeOffset.UtcNow.AddMinutes(-59)));
        attribute.UsedTotps.AddLast(new KeyValuePair<string, DateTimeOffset>("old", DateTimeOffset.UtcNow.AddMinutes(-61)));

        attribute.ConsumeTotp("123456");

        Assert.Equal(["123456", "recent"], attribute.UsedTotps.Select(t => t.Key));
    }

    [Fact]
    public void SecurityKeysAre64RandomBytes()
    {
        // The two calls must differ, so each key comes from fresh random bytes.
        var key = SecurityAttribute.GenerateSecurityKey();

        Assert.Equal(64, key.Length);
        Assert.NotEqual(key, SecurityAttribute.GenerateSecurityKey());
    }
}

public class TextTests
{
    [Fact]
    public void RelativeDates_PastAndFuture()
    {
        // 100 minutes rounds to about 2 hours, and a time 30 seconds ahead still reads as less
        // than a minute ago, so gaps under a minute ignore direction.
        Assert.Equal("about 2 hours ago.", Culture.In("en", () => DateTimeOffset.UtcNow.AddMinutes(-100).ToRelativeDate()));
        Assert.Equal("3 days from now.", Culture.In("en", () => DateTimeOffset.UtcNow.AddDays(3).ToRelativeDate()));
        Assert.Equal("less than a minute ago.", Culture.In("en", () => DateTimeOffset.UtcNow.AddSeconds(30).ToRelativeDate()));
    }

    [Fact]
    public void RelativeDates_PutTheTenseWordFirstInArabicAndPortuguese()
    {
        // In pt-BR and ar the tense word comes before the amount; 61 days gives 2 months and 5.2
        // minutes gives 5 minutes.
        Assert.Equal("ago 2 months.", Culture.In("pt-BR", () => DateTimeOffset.UtcNow.AddDays(-61).ToRelativeDate()));
        Assert.Equal("from now 5 minutes.", Culture.In("ar", () => DateTimeOffset.UtcNow.AddMinutes(5.2).ToRelativeDate()));
    }

    [Fact]
    public void StringHelpers()
    {
        // FromBase64 accepts aGk without its = padding; FirstCharToUpper throws
        // ArgumentNullException on null and ArgumentException on an empty string; centring abc in
        // 8 puts three &nbsp; entities on each side.
        Assert.Equal("aGk=", "hi".ToBase64());
        Assert.Equal("hi", "aGk".FromBase64());
        Assert.Equal("Velnotec", "velnotec".FirstCharToUpper());
        Assert.Throws<ArgumentNullException>(() => ((string)null!).FirstCharToUpper());
        Assert.Throws<ArgumentException>(() => "".FirstCharToUpper());
        Assert.Equal("&nbsp;&nbsp;&nbsp;abc&nbsp;&nbsp;&nbsp;", "abc".CenterInSpaces(8));
    }
}

public class ListSyncTests
{
    [Fact]
    public void FillOrUpdate_RemovesUpdatesAndAppendsInNameOrder()
    {
        var kept = new Device { Id = Guid.NewGuid(), Name = "Desk" };
        var destination = new List<Device> { kept, new Device { Id = Guid.NewGuid(), Name = "Gone" } };

        // Items are matched by Id: Gone has no match and is removed, Desk is updated in place as
        // the same object, and Zed and Attic are new, so they are appended in name order, giving
        // Desk 2, Attic, Zed.
        destination.FillOrUpdate([new Device { Id = Guid.NewGuid(), Name = "Zed" }, new Device { Id = kept.Id, Name = "Desk 2" }, new Device { Id = Guid.NewGuid(), Name = "Attic" }]);

        Assert.Equal(["Desk 2", "Attic", "Zed"], destination.Select(d => d.Name));
        Assert.Same(kept, destination[0]);
    }

    [Fact]
    public void FillOrUpdate_ByANamedProperty_MatchesOnItAndRemovesNothing()
    {
        var kept = new Device { Name = "Desk", CustomName = "old" };
        var destination = new List<Device> { kept, new Device { Name = "Other" } };

        // Matching on Name updates Desk's CustomName in place, keeps Other even though the source
        // lacks it, and appends Attic.
        destination.FillOrUpdate([new Device { Name = "Desk", CustomName = "new" }, new Device { Name = "Attic" }], nameof(Device.Name));

        Assert.Equal(["Desk", "Other", "Attic"], destination.Select(d => d.Name));
        Assert.Equal("new", kept.CustomName);
    }
}

public class CacheTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test starts with an empty
    /// cache.
    /// </summary>
    readonly MemoryDistributedCache cache = new(Options.Create(new MemoryDistributedCacheOptions()));

    [Fact]
    public async Task ValuesAreJsonUnderPrefixDotKey()
    {
        // The typed overloads store JSON under prefix.key, so users and 42 land at users.42, where
        // the plain key can read it; even a string is stored JSON-quoted, as "Ada".
        await cache.SetAsync("users", "42", new User { FirstName = "Ada" });
        await cache.SetStringAsync("names", "first", "Ada");

        Assert.Equal("Ada", (await cache.GetAsync<User>("users", "42")).FirstName);
        Assert.Contains("\"FirstName\":\"Ada\"", Encoding.UTF8.GetString((await cache.GetAsync("users.42"))!));
        Assert.Equal("Ada", await cache.GetStringAsync("names", "first"));
        Assert.Equal("\"Ada\"", await cache.GetStringAsync("names.first"));
    }

    [Fact]
    public async Task AMissingOrRemovedKeyGivesDefault()
    {
        // A removed key and a key that was never set both give null instead of throwing.
        await cache.SetAsync("users", "42", new User());
        await cache.RemoveAsync("users", "42");

        Assert.Null(await cache.GetAsync<User>("users", "42"));
        Assert.Null(await cache.GetStringAsync("names", "missing"));
    }
}

public class HttpTests
{
    /// <summary>
    /// Hands out a fixed access token; these tests never reach the refresh path.
    /// </summary>
    class Bearer(string token) : IBearerAcquirer
    {
        public Task<string> GetTokenAsync() => Task.FromResult(token);
        public Task<string> GetRefreshTokenAsync() => throw new NotSupportedException();
    }

    [Fact]
    public async Task GetAsync_SendsTheCallersBearer_AndGivesDefaultOnRefusal()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        // Serves exactly two requests, answering 200 for Bearer good and 401 otherwise, with the
        // same body both times, so the null result can only come from the status code.
        var serving = Task.Run(async () =>
        {
            for (var i = 0; i < 2; i++)
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = context.Request.Headers["Authorization"] == "Bearer good" ? 200 : 401;
                await context.Response.OutputStream.WriteAsync("""{"firstName":"Ada","settings":"IdleNotifications"}"""u8.ToArray());
                context.Response.Close();
            }
        });
        using var client = new HttpClient();

        var user = await client.GetAsync<User>($"http://localhost:{port}/users", new Bearer("good"));
        Assert.Equal("Ada", user.FirstName);
        // The camel-case JSON names bind to the model's properties, and the settings string binds
        // to the UserSettings enum.
        Assert.Equal(UserSettings.IdleNotifications, user.Settings);
        Assert.Null(await client.GetAsync<User>($"http://localhost:{port}/users", new Bearer("bad")));
        // Awaiting the server loop makes any failure inside it fail the test.
        await serving;
    }

    /// <summary>
    /// Binding port 0 lets the OS pick a free port, which is then released so HttpListener can take
    /// it.
    /// </summary>
    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}

public class ModelTests
{
    [Fact]
    public void DeviceShowsItsCustomName_AndEqualsById()
    {
        var device = new Device { Id = Guid.NewGuid(), Name = "DESKTOP-1" };
        Assert.Equal("DESKTOP-1", device.DisplayName);
        device.CustomName = "Office";
        Assert.Equal("Office", device.DisplayName);

        // Equality compares only Id, so a different Name still counts as equal.
        Assert.True(device.Equals(new Device { Id = device.Id, Name = "other" }));
        Assert.False(device.Equals(null));
        // A new Device, whose Id is Guid.Empty, equals null, while a device with a real Id does
        // not.
        Assert.True(new Device().Equals(null));
    }

    [Fact]
    public void DeviceLogDisplayTime_DropsTheOffset()
    {
        var log = new DeviceLog { Time = new DateTimeOffset(2026, 12, 14, 9, 30, 15, TimeSpan.Zero) };

        // Culture.In with an empty name uses the invariant culture, and DisplayTime then shows
        // local time as MM/dd/yyyy HH:mm:ss with no offset.
        Assert.Equal(log.Time.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), Culture.In("", () => log.DisplayTime));
    }

    [Fact]
    public void TokenExpiry_ReadsANumberOrAString()
    {
        // expires_in may arrive as a JSON number or as a string, and both read as 3600; a
        // fractional number throws InvalidCastException.
        Assert.Equal(3600, JsonSerializer.Deserialize<JwtToken>("""{"expires_in":3600}""")!.token_expiry);
        Assert.Equal(3600, new JwtToken { expires_in = "3600" }.token_expiry);
        Assert.Throws<InvalidCastException>(() => new JwtToken { expires_in = 12.5 }.token_expiry);
    }

    [Fact]
    public void PagedData_MakesANullPageEmpty()
    {
        // A null page is replaced by an empty one, so callers can enumerate Page without checking
        // for null.
        var paged = new PagedData<int>(null!, "next");

        Assert.Empty(paged.Page);
        Assert.Equal("next", paged.ContinuationToken);
    }
}
