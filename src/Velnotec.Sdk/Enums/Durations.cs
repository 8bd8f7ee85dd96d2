/*
 * Two localized duration flags; Year's 255 contains every bit of Month's 127, so
 * Year.HasFlag(Month) is true.
 */
using Velnotec.Sdk.Extensions;
using Velnotec.Sdk.Resources;

namespace Velnotec.Sdk.Enums;

[Flags]
public enum Durations : byte
{
	[LocalizedEnum(nameof(SharedUiTexts.Month), NameResourceType = typeof(SharedUiTexts))]
	Month = 127,

	[LocalizedEnum(nameof(SharedUiTexts.Year), NameResourceType = typeof(SharedUiTexts))]
	Year = 255
}
