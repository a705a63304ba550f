// Run: dotnet build Solveto/example && mono Solveto/example/bin/Debug/net48/Example.exe
using System;
using System.IO;
using System.Xml.XPath;
using Solveto.Xml;

class Example
{
	static void Main()
	{
		// Read a feed (RSS 0.9x, 1.0 or 2.0) and its items' dates.
		var rss = new RssNavigator(new XPathDocument(new StringReader(
			"<rss version='2.0'><channel><title>News</title><item><title>Hello</title><pubDate>Wed, 4 Apr 2007 02:13 GMT</pubDate></item></channel></rss>")));
		foreach (XPathNavigator item in rss.ItemNodes)
			Console.WriteLine(rss.Title + ": " + rss.GetItemTitle(item) + ", " + rss.GetDateTime(item).ToUniversalTime().ToString("u"));

		// Read loose HTML as XML.
		Console.WriteLine(HtmlReader.CreateXmlDocumentFromString("<HTML><BODY><P>Hi<BR>there</BODY></HTML>").OuterXml);
	}
}
