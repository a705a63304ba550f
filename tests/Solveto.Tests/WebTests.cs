using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;
using Solveto.Net;
using Solveto.Web.Services.Corp;
using Solveto.Windows.Forms;
using Solveto.Xml;
using Xunit;

public class WebTests
{
	const string Rss2 = "<rss version='2.0'><channel><title>Feed & Co</title><link>http://a.example/</link>"
		+ "<item><title>One</title><link>http://a.example/1</link><pubDate>Wed, 4 Apr 2007 02:13 GMT</pubDate><description>{0}</description></item></channel></rss>";

	static WebTests()
	{
		Ui.UseTempWininetStore();
		Web.Add("/page.html", "text/html", "<HTML><HEAD><META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=Shift_JIS\">"
			+ "<TITLE>日本語ページ</TITLE><LINK REL=stylesheet HREF=style.css><LINK rel=alternate type=application/rss+xml href=feed.xml>"
			+ "</HEAD><BODY><P>本文<BR><IMG SRC=img.png><A HREF=rdf.rdf>RDF</A></BODY></HTML>", Encoding.GetEncoding(932));
		Web.Add("/nofeed.html", "text/html", "<html><head><title>none</title></head><body>no feed</body></html>");
		Web.Add("/feed.xml", "text/xml", string.Format(Rss2, string.Concat(Enumerable.Repeat("a & b ", 3000))));
		Web.Add("/style.css", "text/css", "p { color: red }");
		Web.Add("/img.png", "image/png", "PNG");
		Web.Add("/proxy-login", "text/html", "login", status: 407, headers: "Proxy-Authenticate: Basic realm=\"x\"\r\n");
	}

	[Fact]
	public void WebLoaderDecodesPageAndDiscoversItsFeed()
	{
		using (var loader = new WebLoader(Web.Root + "page.html"))
		{
			Assert.Contains("<P>本文", loader.GetResultString());
			XmlNode opml = loader.RssAutoDiscovery();
			Assert.Equal("日本語ページ", opml.SelectSingleNode("head/title").InnerText);
			Assert.Equal(Web.Root + "feed.xml", opml.SelectSingleNode("body/outline/@xmlUrl").Value);
		}
	}

	[Fact]
	public void WebLoaderReadsFeedWithManyBareAmpersands()
	{
		using (var loader = new WebLoader(Web.Root + "feed.xml"))
		{
			RssNavigator rss = loader.GetRssNavigator();
			Assert.Equal("Feed & Co", rss.Title);
			XPathNodeIterator items = rss.ItemNodes;
			Assert.True(items.MoveNext());
			Assert.Equal("http://a.example/1", rss.GetItemLink(items.Current));
			Assert.Equal(18000, rss.GetItemDescription(items.Current).Length);
			Assert.Equal(new DateTime(2007, 4, 4, 2, 13, 0), rss.GetDateTime(items.Current).ToUniversalTime());
		}
	}

	// A network stream gives what has come so far, here a few bytes at a time.
	class Trickle : MemoryStream
	{
		public Trickle(string s) : base(Encoding.UTF8.GetBytes(s)) { }
		public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 3)); }
	}

	[Fact]
	public void XmlAutoCorrectStreamKeepsEntitiesThatComeInPieces()
	{
		var rss = new RssNavigator(new XPathDocument(new XmlAutoCorrectStream(new Trickle(string.Format(Rss2, "Tom &amp; Jerry &lt;3 & co")))));
		XPathNodeIterator items = rss.ItemNodes;
		Assert.True(items.MoveNext());
		Assert.Equal("Feed & Co", rss.Title);
		Assert.Equal("Tom & Jerry <3 & co", rss.GetItemDescription(items.Current));
	}

	[Theory]
	[InlineData("<rss version='0.91'><channel><title>T</title><link>http://a/</link><item><title>I</title><link>http://a/1</link></item></channel></rss>")]
	[InlineData("<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns='http://my.netscape.com/rdf/simple/0.9/'><channel><title>T</title><link>http://a/</link></channel><item><title>I</title><link>http://a/1</link></item></rdf:RDF>")]
	[InlineData("<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns='http://purl.org/rss/1.0/'><channel rdf:about='http://a/'><title>T</title><link>http://a/</link></channel><item rdf:about='http://a/1'><title>I</title><link>http://a/1</link></item></rdf:RDF>")]
	[InlineData("<rss version='2.0'><channel><title>T</title><link>http://a/</link><item><title>I</title><guid>http://a/1</guid></item></channel></rss>")]
	[InlineData("<?xml-stylesheet type='text/xsl' href='rss.xsl'?><!-- feed --><rss version='2.0'><channel><title>T</title><link>http://a/</link><item><title>I</title><link>http://a/1</link></item></channel></rss>")]
	public void RssNavigatorAndDocumentReadEachFeedKind(string xml)
	{
		var nav = new RssNavigator(new XPathDocument(new StringReader(xml)));
		XPathNodeIterator it = nav.ItemNodes;
		Assert.True(it.MoveNext());
		Assert.Equal(new[] { "T", "http://a/", "I", "http://a/1" }, new[] { nav.Title, nav.HtmlUrl, nav.GetItemTitle(it.Current), nav.GetItemLink(it.Current) });
		var doc = new XmlDocument();
		doc.LoadXml(xml);
		var rss = new RssDocument(doc);
		Assert.True(RssDocument.IsRss(doc.DocumentElement));
		XmlNode item = rss.ItemNodes[0];
		Assert.Equal(new[] { "T", "http://a/", "I", "http://a/1" }, new[] { rss.Title, rss.HtmlUrl, rss.GetItemTitle(item), rss.GetItemLink(item) });
	}

	[Fact]
	public void HtmlReaderMakesLowerCaseWellNestedXml()
	{
		const string html = "junk<HTML><HEAD><META NAME=a CONTENT=b><TITLE>t</TITLE></HEAD><BODY><P>x<BR>y<IMG SRC=i.png><P>z</BODY></HTML>";
		XmlDocument doc = HtmlReader.CreateXmlDocumentFromString(html);
		Assert.Equal("<html><head><meta name=\"a\" content=\"b\" /><title>t</title></head><body><p>x<br />y<img src=\"i.png\" /></p><p>z</p></body></html>", doc.OuterXml);
		XPathNavigator nav = HtmlReader.CreateNavigatorFromString(html);
		Assert.Equal("i.png", nav.SelectSingleNode(HtmlReader.ImageSrcXPath).Value);
	}

	[Fact]
	public void WebConnectionKeepsOfflineStateAndPings()
	{
		using (new WebConnection(null)) { }
		WebConnection.IsGlobalOffline = true;
		Assert.True(WebConnection.IsGlobalOffline);
		WebConnection.IsGlobalOffline = false;
		Assert.False(WebConnection.IsGlobalOffline);
		WebConnection.Ping(null, Web.Root + "missing", true);
		var e = Assert.Throws<WebException>(() => WebConnection.Ping(null, Web.Root + "missing", false));
		Assert.Equal(HttpStatusCode.NotFound, WebLoader.GetHttpStatusCode(e));
	}

	[Fact]
	public void UrlCacheStoresPageWithLinkedFilesAndCookies()
	{
		var hash = new Hashtable();
		using (var cache = new UrlCache(Web.Root + "page.html"))
			cache.Cache(hash);
		Assert.Equal(new[] { "img.png", "page.html", "style.css" }, hash.Keys.Cast<string>().Select(k => k.Substring(Web.Root.Length)).OrderBy(k => k));
		Assert.All(hash.Values.Cast<object>(), v => Assert.Equal(1, v));
		object entry = UrlCacheEntries.GetCurrentEntries()[Web.Root + "img.png"];
		Assert.Equal("PNG", File.ReadAllText((string)entry.GetType().GetField("lpszLocalFileName").GetValue(entry)));

		UrlCache.SetCookie(Web.Root, "a", "1");
		UrlCache.SetCookie(Web.Root, "b", "2");
		Assert.Equal("2", UrlCache.GetCookie(Web.Root, "b"));
		Assert.Equal(2, UrlCache.GetCookies(Web.Root).Length);
		Assert.Null(UrlCache.GetCookie("http://127.0.0.2/"));
	}

	[Fact]
	public void LoginDialogUpdatesTheGivenCredential()
	{
		var original = new NetworkCredential("taro", "old");
		var got = Ui.Modal(() => LoginDialog.GetCredential(null, original), f => {
			var ok = Ui.Find<Button>(f, "bOK");
			Ui.Find<TextBox>(f, "Password").Text = "";
			Assert.False(ok.Enabled);
			Ui.Find<TextBox>(f, "Password").Text = "new";
			ok.PerformClick();
		});
		Assert.Same(original, got);
		Assert.Equal("new", original.Password);
	}

	[Fact]
	public void ProxyLoginErrorAsksForProxyCredentials()
	{
		var e = Assert.Throws<WebException>(() => new WebLoader(Web.Root + "proxy-login").GetResponse());
		string title = null;
		bool handled = Ui.Modal(() => WebLoader.HandleError(null, e), f => {
			title = f.Text;
			Ui.Find<TextBox>(f, "UserName").Text = "proxyuser";
			Ui.Find<TextBox>(f, "Password").Text = "pw";
			Ui.Find<Button>(f, "bOK").PerformClick();
		});
		Assert.True(handled);
		Assert.Equal("プロキシ認証", title);
		Assert.Equal("proxyuser", ((NetworkCredential)DefaultProxy.ProxyCredentials).UserName);
		Assert.False(WebLoader.HandleError(null, new WebException("other")));
	}

	[Fact]
	public void ProxyDialogSetsTheProxyThatRssSvcGoesThrough()
	{
		const string Settings = @"Software\Glue Software";
		RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings);
		object mode = key.GetValue("ProxyMode"), proxy = key.GetValue("WebProxy");
		key.Close();
		try
		{
			var dr = Ui.Modal(() => DefaultProxy.ShowCustomizeDialog(null), f => {
				Ui.Find<CheckBox>(f, "UseDefault").Checked = false;
				Ui.Find<CheckBox>(f, "EnableProxy").Checked = true;
				Ui.Find<TextBox>(f, "Address").Text = "127.0.0.1";
				Ui.Find<TextBox>(f, "Port").Text = "abc";	// no number: OK leaves the dialog open, nothing applied
				Ui.Find<Button>(f, "bOK").PerformClick();
				var later = new Timer { Interval = 200 };
				later.Tick += (s, e) => {
					later.Stop();
					Ui.Find<TextBox>(f, "Port").Text = "18005";
					Ui.Find<Button>(f, "bOK").PerformClick();
				};
				later.Start();
			});
			Assert.Equal(DialogResult.OK, dr);
			using (key = Registry.CurrentUser.OpenSubKey(Settings))
				Assert.Equal(new object[] { "Own", Web.Root }, new[] { key.GetValue("ProxyMode"), key.GetValue("WebProxy") });

			// With no feed on the page, discovery asks the fixed-host service, which only the proxy reaches.
			Web.Add("/Rss/RssSvc.asmx", "text/xml; charset=utf-8", "<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
				+ "<FindUrlsResponse xmlns='http://solveto.co.jp/Rss/WebServices/'><FindUrlsResult><opml><body><outline xmlUrl='http://b.example/rss' /></body></opml></FindUrlsResult></FindUrlsResponse></soap:Body></soap:Envelope>");
			using (var loader = new WebLoader(Web.Root + "nofeed.html"))
				Assert.Contains("xmlUrl=\"http://b.example/rss\"", loader.RssAutoDiscovery().OuterXml);
			Assert.Contains(Web.Requests, r => r.StartsWith("POST http://www.solveto.example/Rss/RssSvc.asmx ") && r.Contains(Web.Root + "nofeed.html"));
		}
		finally
		{
			key = Registry.CurrentUser.CreateSubKey(Settings);
			foreach (var v in new[] { Tuple.Create("ProxyMode", mode), Tuple.Create("WebProxy", proxy) })
				if (v.Item2 == null) key.DeleteValue(v.Item1, false); else key.SetValue(v.Item1, v.Item2);
			key.Close();
		}
	}

	[Fact]
	public void ServiceClientsUseTheUrlSettings()
	{
		Web.Add("/Regist/RegSvc.asmx", "text/xml; charset=utf-8", "<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
			+ "<AppMessageResponse xmlns='http://vendor.example/Regist' /></soap:Body></soap:Envelope>");
		var reg = new Reg();
		Assert.Equal(Web.Root + "Regist/RegSvc.asmx", reg.Url);
		reg.AppMessage("AutoDCF", "hello from the test");
		Assert.Contains(Web.Requests, r => r.StartsWith("POST /Regist/RegSvc.asmx ") && r.Contains("http://vendor.example/Regist/AppMessage") && r.Contains("hello from the test"));
		Assert.Equal(new Uri(Web.Root + "Redir.aspx?p=AutoDCF/Update&appver=1.2&lang=" + CultureInfo.CurrentUICulture.Name), Redir.GetRedirUri("AutoDCF", "Update", "appver=1.2"));
	}
}
