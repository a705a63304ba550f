/*
 * Captures each whitespace-separated argument in group Arg, dropping the quotes around a
 * double-quoted argument.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexCommandLine : Regex
	{
		public RegexCommandLine() : base("(\"(?<Arg>[^\"]*)\"|(?<Arg>\\S+))(\\s+(\"(?<Arg>[^\"]*)\"|(?<Arg>\\S+)))*", RegexOptions.ExplicitCapture | RegexOptions.Compiled)
		{
		}
	}
}
