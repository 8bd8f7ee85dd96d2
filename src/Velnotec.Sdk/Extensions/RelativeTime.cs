/*
 * Turns a timestamp into localized relative text such as a number of minutes ago. The sign of the
 * difference from the current UTC time picks the tense word. The absolute difference in minutes
 * then picks the first threshold in a sorted table that exceeds it, and that entry's formatter
 * builds the phrase. The current UI language decides whether the tense word comes before or after
 * the phrase.
 */
using Velnotec.Sdk.Resources;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Velnotec.Sdk.Extensions;

public static class RelativeTime
{
	/// <summary>
	/// Keys are upper bounds in minutes, kept ascending by SortedList: 1440 is a day, 43200 is 30
	/// days and 525600 is 365 days. Example: 200 minutes is past 90 but under 1440, giving the
	/// hours text with Round(3.33) = 3.
	/// </summary>
	private static readonly SortedList<double, Func<TimeSpan, string>> offsets = new()
	{
		{ .75, _ => SharedUiTexts.RelativeTimeLessThanMinute },
		{ 1.5, _ => SharedUiTexts.RelativeTimeAboutMinute },
		{ 45, x => string.Format(SharedUiTexts.RelativeTimeMinutes, Math.Round(x.TotalMinutes, 0).ToString("F0")) },
		{ 90, _ => SharedUiTexts.RelativeTimeAboutAnHour },
		{ 1440, x => string.Format(SharedUiTexts.RelativeTimeAboutHours, Math.Round(x.TotalHours, 0).ToString("F0")) },
		{ 2880, _ => SharedUiTexts.RelativeTimeDay },
		{ 43200, x => string.Format(SharedUiTexts.RelativeTimeDays, Math.Round(x.TotalDays, 0).ToString("F0")) },
		{ 86400, _=> SharedUiTexts.RelativeTimeMonth},
		{ 525600, x => string.Format(SharedUiTexts.RelativeTimeMonths, Math.Round(x.TotalDays / 30d, 0).ToString("F0"))},
		{ 1051200, _ => SharedUiTexts.RelativeTimeYear },
		{ double.MaxValue, x =>  string.Format(SharedUiTexts.RelativeTimeYears, Math.Round(x.TotalDays / 365d, 0).ToString("F0"))},
	};

	//In these languages the tense word is placed before the time span.
	private static readonly string[] invertedTimeSuffixLanguages = new[] { "ar", "pt" };

	public static string ToRelativeDate(this DateTimeOffset input)
	{
		var toRelativeDate = (DateTimeOffset.UtcNow - input);

		// A time up to one minute in the future still reads as past, because the test is greater
		// than minus one. Example: input 30 seconds ahead gives -0.5 minutes and the ago text.
		var suffix = (toRelativeDate.TotalMinutes > -1) ? SharedUiTexts.RelativeTimeAgo : SharedUiTexts.RelativeTimeFromNow;

		// Taking the absolute tick count lets future times use the same thresholds.
		toRelativeDate = new TimeSpan(Math.Abs(toRelativeDate.Ticks));

		if (invertedTimeSuffixLanguages.Contains(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant()))
		{
			// The last key is double.MaxValue, so First finds an entry for any span.
			return $"{suffix} {offsets.First(n => toRelativeDate.TotalMinutes < n.Key).Value(toRelativeDate)}.";
		}
		else
		{
			return $"{offsets.First(n => toRelativeDate.TotalMinutes < n.Key).Value(toRelativeDate)} {suffix}.";
		}
	}
}
