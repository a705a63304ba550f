/*
 * Captures the charset of a meta Content-Type declaration into group charset, whether http-equiv
 * comes before or after the content attribute.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexHtmlCharset : Regex
	{
		public RegexHtmlCharset() : base("<meta\\s+(http-equiv=\"Content-Type\"\\s+content=\"text/html;\\s*charset=\\s*(?<charset>[^\"]+)|content=\"text/html;\\s*charset=(?<charset>[^\"]+)\"\\s+http-equiv=\"Content-Type\")", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline)
		{
		}
	}
}
