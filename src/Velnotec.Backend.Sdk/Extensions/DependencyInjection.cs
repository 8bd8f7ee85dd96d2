using Velnotec.Backend.Sdk.Extensions;
using Velnotec.Backend.Sdk.Interfaces.DataStorage;
using Microsoft.Extensions.DependencyInjection;

using System.Collections.Generic;

namespace Velnotec.Backend.Sdk.Extensions;

public static class DependencyInjection
{
	/// <summary>
	/// Registers one shared database facade for the whole container; the configuration dictionary
	/// is handed to the implementation's constructor alongside any services it also asks for.
	/// </summary>
	public static IServiceCollection AddVelnotecDb<TVelnotecDb>(this IServiceCollection services, Dictionary<string, object> configuration) where TVelnotecDb : IVelnotecDb
	{
		// The factory runs lazily, so a missing constructor match only surfaces on first
		// resolution of IVelnotecDb.
		services.AddSingleton<IVelnotecDb>(sp => ActivatorUtilities.CreateInstance<TVelnotecDb>(sp, configuration));

		return services;
	}
}
