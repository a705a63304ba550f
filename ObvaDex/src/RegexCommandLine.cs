/*
 * Matches whitespace-separated arguments, each quoted or a non-space run, capturing every argument
 * under group Arg.
 */
using System.Text.RegularExpressions;

namespace ObvaDex
{
	/// <summary>
	/// Windows 形式のコマンドライン表現を処理する正規表現。
	/// </summary>
	public class RegexCommandLine : Regex
	{
		public RegexCommandLine() : base("(\"(?<Arg>[^\"]*)\"|(?<Arg>\\S+))(\\s+(\"(?<Arg>[^\"]*)\"|(?<Arg>\\S+)))*",
			RegexOptions.Compiled | RegexOptions.ExplicitCapture )
		{
		}
	}
}
