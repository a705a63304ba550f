namespace Solveto.Xml
{
	using System;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Xml.XPath;
	using Solveto.Sgml;

	public class HtmlReader : SgmlReader, IXPathNavigable
	{
		#region Constants

		public const string StyleSheetHrefXPath = "//link[translate(@rel, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='stylesheet']/@href";
		public const string ImageSrcXPath = "//img/@src";
		public const string FrameSrcXPath = "//*[local-name()='frame' or local-name()='iframe']/@src";
		public const string ScriptSrcXPath = "//script/@src";

		#endregion

		#region Static members

		static Regex RegexSkipTo = new Regex("<HTML", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		static Regex reCharset = new RegexHtmlCharset();

		static Regex reHead = new RegexHtmlHead();

		#endregion

		#region Constructors and destructors
		public HtmlReader()
		{
			this.DocType = "HTML";
		}

		public HtmlReader(TextReader reader) : this()
		{
			this.InputStream = reader;
		}

		#endregion

		#region Static methods

		public static HtmlReader FromHtmlString(string html)
		{
			Match m = RegexSkipTo.Match(html);
			if (m.Success) {
				html = html.Substring(m.Index);
			}

			return new HtmlReader(new StringReader(html));
		}
		#endregion

		#region HTML reader specific members		

		public XmlDocument CreateXmlDocument()
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(this);
			return doc;
		}

		public  XPathDocument CreateXPathDocument()
		{
			return new XPathDocument(this);
		}

		public XPathNavigator CreateNavigator()
		{
			XPathDocument doc = new XPathDocument(this);
			return doc.CreateNavigator();
		}
		#endregion

		#region Static HTML specific members

		public static XmlDocument CreateXmlDocumentFromString(string html)
		{
			HtmlReader reader = FromHtmlString(html);
			return reader.CreateXmlDocument();
		}
	
		public static XPathDocument CreateXPathDocumentFromString(string html)
		{
			HtmlReader reader = FromHtmlString(html);
			return reader.CreateXPathDocument();
		}

		public static XPathNavigator CreateNavigatorFromString(string html)
		{
			HtmlReader reader = FromHtmlString(html);
			return reader.CreateNavigator();
		}

		/// <summary>
		///  	Gets the encoding declared in the HTML buffer, or the given
		///  	encoding if none could be determined.
		///  </summary>
		/// <remarks>
		///  	It does not check any comment or something else, it just
		///  	skips to the first &lt;head&gt; section and get the
		///  	Content-Type attribute in &lt;meta&gt; element.
		/// </remarks>
		/// <param name='buffer'></param>
		/// <param name='encoding'></param>
		/// <returns></returns>
		internal static Encoding GetHtmlEncoding(byte[] buffer, Encoding encoding)
		{
			string enc = HtmlReader.GetHtmlEncodingName(buffer);
			if (enc != null)
			{
				try
				{
					encoding = Encoding.GetEncoding(enc);
				}
				catch (Exception)
				{
					// ignore
				}
			}

			return encoding;
		}


		/// <summary>
		/// Same as GetHtmlEncoding, but returns the name of the encoding instead of 
		/// an actual object.
		/// </summary>
		/// <param name='buffer'></param>
		/// <returns></returns>
		private static string GetHtmlEncodingName(byte[] buffer)
		{
			// I know that this is sort of a crude approach, but we do not have
			// enough information to actually interpret the characters, since
			// it is well possible that we misinterpret the current encoding, 
			// so all I'm looking for are strings with no special characters in
			// it.
			string text = Encoding.ASCII.GetString(buffer);
			
			text = GetHtmlHeadSection(text);

			Match m = reCharset.Match(text);
			Group grp = m.Groups["charset"];
			if (!grp.Success)
			{
				return null;
			}

			return grp.Value;
		}		

		private static string GetHtmlHeadSection(string text)
		{
			Match m = reHead.Match(text);
			Group grp = m.Groups["head"];

			if (!grp.Success)
			{
				return "";
			}

			return grp.Value;
		}
		#endregion
	}
}
