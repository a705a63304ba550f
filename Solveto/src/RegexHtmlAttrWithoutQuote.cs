/*
 * Matches unquoted name=value pairs of word characters, capturing them in groups name and value.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexHtmlAttrWithoutQuote : Regex
	{
		public RegexHtmlAttrWithoutQuote() : base("\\b(?<name>[\\w_]+)=(?<value>[\\w_]+)\\b", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled)
		{
		}
	}
}
