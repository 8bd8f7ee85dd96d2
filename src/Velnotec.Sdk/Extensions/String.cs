using System;
using System.Text;

namespace Velnotec.Sdk.Extensions;

public static class String
{
	public static string ToBase64(this string plainText)
	{ 
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText)); 
	}

	/// <summary>
	/// Pads with "=" up to a multiple of four so unpadded input converts; a length with remainder 1
	/// is still invalid and throws.
	/// </summary>
	public static string FromBase64(this string base64String)
	{
		// Sometimes the equal signs are missing from a base64 string but they are required for
		// the conversion to byte array. This step adds any = missing so that the conversion works
		while (base64String.Length % 4 != 0) 
			base64String += "=";
		var data = Convert.FromBase64String(base64String);
		return Encoding.UTF8.GetString(data);
	}

	public static string FirstCharToUpper(this string input)
	{
		if (input is null)
			throw new ArgumentNullException(nameof(input));
		if (input is "")
			throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));

		// Only the first character is upper-cased, using the current culture; the rest is kept as
		// is.
		return $"{input[0].ToString().ToUpper().AsSpan()}{input.AsSpan()[1..]}";
	}

	/// <summary>
	/// Pads with HTML non-breaking spaces on both sides. An odd gap is rounded up, so the result is
	/// one space longer than asked: text of 3 in 8 gets 3 on each side.
	/// </summary>
	public static string CenterInSpaces(this string text, int totalLength)
	{
		var missingSpaces = totalLength - text.Length;

		if (missingSpaces % 2 == 1)
			missingSpaces += 1;

		var prepend = new StringBuilder();

		for (var i = 0; i < missingSpaces / 2; i++)
			prepend.Append("&nbsp;");

		return $"{prepend}{text}{prepend}";
	}
}
