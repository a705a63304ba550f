/*
 * Matches a meta tag with name or http-equiv plus content in either order, capturing groups name,
 * http and content.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexHtmlMeta : Regex
	{
		public RegexHtmlMeta() : base("<meta\\s+((name=\"(?<name>[^\"]+)|http-equiv=\"(?<http>[^\"]+))\"\\s+content=\"(?<content>[^\"]+)|content=\"(?<content>[^\"]+)\"\\s+(name=\"(?<name>[^\"]+)|http-equiv=\"(?<http>[^\"]+)))\"\\s*>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline)
		{
		}
	}
}
