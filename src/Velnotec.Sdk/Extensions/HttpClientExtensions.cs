/*
 * GET helper that fetches a bearer token, calls the URL and deserializes the JSON body into T. A
 * non-success status or any exception, including a failing token fetch, yields default(T).
 */
using Velnotec.Sdk.Interfaces;

using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Velnotec.Sdk.Extensions;

public static class HttpClientExtensions
{
	public static async Task<T> GetAsync<T>(this HttpClient client, string url, IBearerAcquirer bearerAcquirer)
	{
		try
		{
			var token = await bearerAcquirer.GetTokenAsync();

			// Default headers belong to the client, so after this call the cleared set and this
			// token also apply to later requests made through it.
			client.DefaultRequestHeaders.Clear();
			client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
			var response = await client.GetAsync(url);

			if (!response.IsSuccessStatusCode)
				return default;

			var jsonString = await response.Content.ReadAsStringAsync();

			// Property names match regardless of case, and enums may arrive as their names rather
			// than numbers.
			var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
			options.Converters.Add(new JsonStringEnumConverter());

			return JsonSerializer.Deserialize<T>(jsonString, options);
		}
		catch (Exception)
		{
			return default;
		}
	}
}
