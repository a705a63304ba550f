/*
 * Captures the trimmed text of the head section, ending at the first </head> or <body>.
 */
using System.Text.RegularExpressions;

namespace Solveto
{
	public class RegexHtmlHead : Regex
	{
		public RegexHtmlHead() : base("<head>\\s*(?<head>.*?)\\s*(</head>|<body>)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline)
		{
		}
	}
}
