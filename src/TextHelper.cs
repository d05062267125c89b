using UnityEngine;
using System.Text;

public static class TextHelper
{
	/// <summary>
	/// Lower-case letters and digits with single dashes between words, e.g. "Longer Gami!" gives
	/// "longer-gami".
	/// </summary>
	public static string GenerateSlug(string text)
	{
		StringBuilder slug = new StringBuilder();
		bool dash = false;
		foreach (char c in (text ?? string.Empty).ToLowerInvariant())
		{
			if (char.IsLetterOrDigit(c))
			{
				if (dash && slug.Length > 0)
				{
					slug.Append('-');
				}
				slug.Append(c);
				dash = false;
			}
			else
			{
				dash = true;
			}
		}
		return slug.ToString();
	}
}
