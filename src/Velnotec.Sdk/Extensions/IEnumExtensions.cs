using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Velnotec.Sdk.Extensions;

/// <summary>
/// Description attribute whose text can come from a static property on a resource type, found by
/// using the given key as the property name.
/// </summary>
public class LocalizedEnumAttribute : DescriptionAttribute
{
	PropertyInfo _nameProperty;
	Type _resourceType;

	public LocalizedEnumAttribute(string displayNameKey) : base(displayNameKey) { }

	public Type NameResourceType
	{
		get { return _resourceType; }
		set
		{
			_resourceType = value;
			// Assigning the resource type resolves the property immediately; if no such property
			// exists the key text itself is returned.
			_nameProperty = _resourceType.GetProperty(Description, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		}
	}

	public override string Description
	{
		get
		{
			//check if nameProperty is null and return original displayName value
			if (_nameProperty == null)
				return base.Description;

			return (string)_nameProperty.GetValue(_nameProperty.DeclaringType, null);
		}
	}
}

public static class EnumExtender
{
	public static string GetLocalizedDescription(this Enum @enum)
	{
		if (@enum == null)
			return null;

		// A value that is not a named member, such as a combination of flags, finds no field and
		// gives this text.
		string description = @enum.ToString();

		// Reads DescriptionAttribute, including the localized subclass, from the enum field;
		// without one the member name is returned.
		var attr = (DescriptionAttribute[])@enum.GetType().GetField(description)?.GetCustomAttributes(typeof(DescriptionAttribute), false);
		if (attr?.Any() == true)
			return attr[0].Description;

		return description;
	}

}
