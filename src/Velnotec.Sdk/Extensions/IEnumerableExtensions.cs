/*
 * Brings a destination list in line with a source sequence in place. Destination items that match
 * a source item get every writable property copied from it, and unmatched source items are
 * appended. The IIdentifiable overload matches on Id and also removes destination items missing
 * from the source. The other overload matches on a property named by the caller and removes
 * nothing.
 */
using Velnotec.Sdk.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnotec.Sdk.Extensions;

public static class IEnumerableExtensions
{
	public static void FillOrUpdate<T>(this IList<T> destination, IEnumerable<T> from) where T : IIdentifiable 
	{
		// When T implements INameable, the source is sorted by Name, so appended items arrive in
		// name order while existing items keep their positions.
		if (typeof(T).GetInterfaces().Any(i => i == typeof(INameable)))
			from = from.OrderBy(n => ((INameable)n).Name);

		// ToList takes a snapshot, so removing from destination inside the loop does not disturb
		// the enumeration.
		foreach (var destinationItem in destination.ToList())
		{
			if (!from.Any(d => d.Id == destinationItem.Id))
				destination.Remove(destinationItem);
		}

		foreach (T sourceItem in from)
		{
			var destinationItem = destination.Where(d => d.Id == sourceItem.Id).FirstOrDefault();
			if (destinationItem is not null)
			{
				foreach (var destinationProperty in typeof(T).GetProperties())
				{
					if (destinationProperty.CanWrite)
					{
						// The matched destination object is updated in place, so other references
						// to it see the new values.
						destinationProperty.SetValue(destinationItem, destinationProperty.GetValue(sourceItem));
					}
				}
			}
			else
			{
				destination.Add(sourceItem);
			}
		}
	}
	public static void FillOrUpdate<T>(this IList<T> destination, IEnumerable<T> from, string identityPropertyName)
	{
		var identityProperty = typeof(T).GetProperty(identityPropertyName);

		if (typeof(T).GetInterfaces().Any(i => i == typeof(INameable)))
			from = from.OrderBy(n => ((INameable)n).Name);

		foreach (T sourceItem in from)
		{
			// Identity values are compared with object.Equals, so boxed values such as Guid or int
			// match by value.
			var destinationItem = destination.Where(d => object.Equals(identityProperty.GetValue(d), identityProperty.GetValue(sourceItem))).FirstOrDefault();
			if (destinationItem is not null)
			{
				foreach (var destinationProperty in typeof(T).GetProperties())
				{
					if (destinationProperty.CanWrite)
					{
						destinationProperty.SetValue(destinationItem, destinationProperty.GetValue(sourceItem));
					}
				}
			}
			else
			{
				destination.Add(sourceItem);
			}
		}
	}
}
