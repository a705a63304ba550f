/*
 * Captures a tag and, greedily, its inner text up to the last same-named closing tag, or else a
 * lone opening tag.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexHtmlTag : Regex
	{
		public RegexHtmlTag() : base("<(?<tag>\\w+)[^>]*>(?<inner>.*)</\\k<tag>>|<(?<tag>\\w+)[^>]*>", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline)
		{
		}
	}
}
