/*
 * Matches an opening A tag in any case, capturing its name in group tag.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexHtmlATag : Regex
	{
		public RegexHtmlATag() : base("<\\s*(?<tag>A)\\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline)
		{
		}
	}
}
