/*
 * Extensions over IDistributedCache that build every key as prefix, a dot, then key, and store
 * values as UTF-8 JSON bytes. Setters serialize through ToByteArray and pass the bytes to the
 * cache. Getters fetch the bytes and, unless they are missing or empty, turn them back through
 * FromByteArray. An entry is only found again with the same prefix and key pair it was written
 * with.
 */
using Microsoft.Extensions.Caching.Distributed;

using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Velnotec.Sdk.Extensions;

public static class DistributedCacheExtensions
{
	public static Task SetAsync<T>(this IDistributedCache distributedCache, string prefix, string key, T value, DistributedCacheEntryOptions options, System.Threading.CancellationToken token = default(System.Threading.CancellationToken)) where T : new()
	{

		// Example: prefix "user" and key "42" give the cache key "user.42".
		return distributedCache.SetAsync(prefix + "." + key, value.ToByteArray(), options, token);
	}

	public static Task SetAsync<T>(this IDistributedCache distributedCache, string prefix, string key, T value, System.Threading.CancellationToken token = default(System.Threading.CancellationToken)) where T : new()
	{
		return distributedCache.SetAsync(prefix + "." + key, value.ToByteArray(), token);
	}

	public static Task SetStringAsync(this IDistributedCache distributedCache, string prefix, string key, string value, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
	{
		// Strings are stored as JSON too, so the text abc is saved with its surrounding quotes,
		// and GetStringAsync strips them again through the deserializer.
		return distributedCache.SetAsync(prefix + "." + key, value.ToByteArray(), token);
	}

	public static async Task<string> GetStringAsync(this IDistributedCache distributedCache, string prefix, string key, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
	{
		var result = await distributedCache.GetAsync(prefix + "." + key, token).ConfigureAwait(false);
		// A missing entry (null) or zero-length bytes gives null instead of reaching the
		// deserializer.
		return result == null || result.Length == 0
			? default(string)
			: result.FromByteArray<string>();
	}

	public static async Task<T> GetAsync<T>(this IDistributedCache distributedCache, string prefix, string key, System.Threading.CancellationToken token = default(System.Threading.CancellationToken)) where T : new()
	{
		var result = await distributedCache.GetAsync(prefix + "." + key, token).ConfigureAwait(false);
		// For a value type default(T) is its zero value, so a missing entry reads the same as a
		// stored zero.
		return result == null || result.Length == 0
			? default(T)
			: result.FromByteArray<T>();
	}

	public static Task RemoveAsync(this IDistributedCache distributedCache, string prefix, string key, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
	{
		return distributedCache.RemoveAsync(prefix + "." + key, token);
	}

	/// <summary>
	/// The JSON text is encoded as UTF-8; FromByteArray reverses both steps in the opposite order.
	/// </summary>
	public static byte[] ToByteArray<T>(this T obj)
	{
		var serializedObj = JsonSerializer.Serialize(obj);
		return System.Text.Encoding.UTF8.GetBytes(serializedObj);
	}

	public static T FromByteArray<T>(this byte[] byteArray)
	{
		var serializedObj = System.Text.Encoding.UTF8.GetString(byteArray);
		return JsonSerializer.Deserialize<T>(serializedObj);
	}
}
