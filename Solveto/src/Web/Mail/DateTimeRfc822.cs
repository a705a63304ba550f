using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
namespace Solveto.Web.Mail
{
	public class DateTimeRfc822
	{
		/// <summary>
		/// Inputs;
		/// 
		/// 'Sat, 14 Apr 2007 02:13:29 +1000'
		/// 'Sat, 14 Apr 2007 02:13:29 -1000'
		/// 'Sat, 14 Apr 2007 02:13:29 -10:00'
		/// 'Sat, 14 Apr 2007 02:13:29 EST'
		/// 'Sat, 14 Apr 2007 02:13:29'
		/// 'Sat, 14 Apr 2007 02:13:29 Z'.
		/// 
		/// Following timezone codes are supported in the above
		/// format:
		///  
		/// -- UT, GMT, Z: +00:00
		/// -- EST: -05:00
		/// -- EDT: -04:00
		/// -- CST: -06:00
		/// -- CDT: -05:00
		/// -- MST: -07:00
		/// -- MDT: -06:00
		/// -- PST: -08:00
		/// -- PDT: -07:00
		/// -- A: -01:00
		/// -- N: +01:00
		/// -- M: -12:00
		/// -- Y: +12:00
		/// 
		/// Any other timezone name makes the parse fail.
		/// 
		/// Outputs:
		/// 
		/// Date and time converted to the local system's timezone
		/// when a timezone is given.
		/// </summary>
		/// <param name="value">
		/// The RFC822 datetime to parse. </param>
		/// <returns>
		/// The date that represents the datetime provided.
		/// </returns>
		public static DateTime Parse(string value)
		{
			DateTimeFormatInfo dateTimeFormatInfo =
				DateTimeFormatInfo.InvariantInfo;
			DateTimeStyles dateTimeStyles = DateTimeStyles.AllowWhiteSpaces;
			try
			{
				/*
				 * Handles dates in the format specified in internet
				 * message RFC2822.
				 */
				return DateTime.ParseExact(value,
					"ddd, dd MMM yyyy HH:mm:ss zzz",
					dateTimeFormatInfo, dateTimeStyles);
			}
			catch (FormatException)
			{
				/*
				 * Handles dates in a more flexible manner.
				 */
				Match m = RegexDateTimeRfc822.Match(value);
				if (!m.Success)
				{
					throw new FormatException();
				}
				StringBuilder sb = new StringBuilder();
				if (m.Groups["dow"].Success)
				{
					sb.Append("ddd, ");
				}
				sb.Append("d MMM ");
				if (m.Groups["y"].Length == 2)
				{
					sb.Append("yy");
				}
				else
				{
					sb.Append("yyyy");
				}
				sb.Append(m.Groups["s"].Success ? " HH:mm:ss" : " HH:mm");
				Group zGroup = m.Groups["z"];
				if (zGroup.Success)
				{
					string timeZone = zGroup.Value;
					int zStartIndex = zGroup.Index;
					if (Char.IsLetter(timeZone[0]))
					{
						switch (timeZone)
						{
							case "UT":
							case "GMT":
							case "Z":
								// "UT", "GMT", "Z", treat as "+00:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"+0000");
								break;
							case "EST":
								// "EST", treat as "-05:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"-0500");
								break;
							case "EDT":
								// "EDT", treat as "-04:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"-0400");
								break;
							case "CST":
							case "CDT":
								// "CST", "CDT", treat as "-06:00",
								// "-05:00" respt.
								value = string.Concat(
									value.Substring(0, zStartIndex),
									(timeZone[1] == 'S') ? "-0600" : "-0500");
								break;
							case "MST":
							case "MDT":
								// "MST", "MDT", treat as "-07:00",
								// "-06:00" respt.
								value = string.Concat(
									value.Substring(0, zStartIndex),
									(timeZone[1] == 'S') ? "-0700" : "-0600");
								break;
							case "PST":
							case "PDT":
								// "PST", "PDT", treat as "-08:00",
								// "-07:00" respt.
								value = string.Concat(
									value.Substring(0, zStartIndex),
									(timeZone[1] == 'S') ? "-0800" : "-0700");
								break;
							case "A":
								// "A", treat as "-01:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"-0100");
								break;
							case "M":
								// "M", treat as "-12:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"-1200");
								break;
							case "N":
								// "N", treat as "+01:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"+0100");
								break;
							case "Y":
								// "Y", treat as "+12:00".
								value = string.Concat(
									value.Substring(0, zStartIndex),
									"+1200");
								break;
						}
					}
					sb.Append(" zzz");
				}
				return DateTime.ParseExact(value, sb.ToString(),
					dateTimeFormatInfo, dateTimeStyles);
			}
		}
		private static Regex RegexDateTimeRfc822 = new Regex(
			@"\s*(?<dow>[a-z]{3}\s*,\s*)?" + // day of week
			@"(?<d>\d{1,2})\s+" + // day of month
			@"(?<M>[a-z]{3})\s+" + // month
			@"(?<y>\d{2,4})\s+" + // year
			@"(?<h>\d{2}):(?<M>\d{2})(:(?<s>\d{2}))?" + // time
			@"(\s+(?<z>[+-]\d{4}|[a-z]{1,3}))?", // timezone
			RegexOptions.Compiled | RegexOptions.IgnoreCase);
	}
}
