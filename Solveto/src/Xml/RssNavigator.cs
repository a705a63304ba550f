/*
 * Reads RSS 0.9, 1.0 or 2.0 feed fields through an XPathNavigator instead of a DOM. Each set of
 * Navigator runs OnXPathNavigatorChanged, which finds the root element, picks the RSS namespace
 * and locates the channel. It stores a channel navigator and a namespace manager that every later
 * query needs. Each query compiles its XPath with that manager and returns the first match's
 * string value.
 */
using System;
using System.Xml.XPath;
using System.Xml;
using Solveto.Web.Mail;

namespace Solveto.Xml
{
	public class RssNavigator
	{
		public const string Prefix = "rss";
		public const string DublinCorePrefix = "dc";
		public const string ContentPrefix = "content";

		#region Properties and constructors

		private XPathNavigator _nav;
		private XmlNamespaceManager _nsmgr;

		private XPathNavigator _channel;

		public RssNavigator(XPathNavigator nav)
		{
			this.Navigator = nav;
		}

		public RssNavigator(IXPathNavigable nav)
		{
			this.Navigator = nav.CreateNavigator();
		}
		
		public XPathNavigator Navigator {
			get { return this._nav; }
			set {
				this._nav = value;
				this.OnXPathNavigatorChanged();
			}
		}

		private void OnXPathNavigatorChanged()
		{
			// get channel navigator
			XPathNavigator nav = this.Navigator;
			// This moves the caller's own navigator, which ends on the root element.
			nav.MoveToRoot();
			nav.MoveToChild(XPathNodeType.Element); // the root element, past comments and processing instructions
			string rssnsUri;
			XPathNavigator ch = nav.Clone(); // avoid changing current position
			switch (string.IsInterned(nav.LocalName)) {
			case Prefix: // RSS 0.9/1.0/2.0
				rssnsUri = nav.NamespaceURI;
				// The very first child node must be channel; with no children, ch stays on rss and
				// the check fails as well.
				ch.MoveToFirstChild();
				if (ch.LocalName != "channel")
					throw new ArgumentException("<rss> has no <channel> as its first child");
				break;
			case "RDF": // RSS 1.0
				if (nav.NamespaceURI != "http://www.w3.org/1999/02/22-rdf-syntax-ns#")
					throw new ArgumentException(string.Format("<RDF> has incorrect namespace \"{0}\"", nav.NamespaceURI));
				if (ch.MoveToFirstChild() && ch.LocalName == "channel") {
					rssnsUri = ch.NamespaceURI;
				} else {
					rssnsUri = "http://purl.org/rss/1.0/";
					// A non-channel first child has already moved ch, so it is reset, and channel
					// queries then run against the RDF element itself.
					ch = nav.Clone();
				}
				break;
			default:
				throw new NotSupportedException(string.Format("Unsupported root tag: <{0}>", nav.Name));
			}
			this._channel = ch;

			// create rss namespaces manager
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);
			nsmgr.AddNamespace(Prefix, rssnsUri);
			nsmgr.AddNamespace(DublinCorePrefix, "http://purl.org/dc/elements/1.1/");
			nsmgr.AddNamespace(ContentPrefix, "http://purl.org/rss/1.0/modules/content/");
			this._nsmgr = nsmgr;
		}

		#endregion

		#region Basic compile/select methods
		private XPathExpression Compile(string xpath)
		{
			XPathExpression xpe = this.Navigator.Compile(xpath);
			// Compiled anew on each call; the context binds the rss, dc and content prefixes so
			// the XPath can resolve them.
			xpe.SetContext(this._nsmgr);
			return xpe;
		}

		private XPathNodeIterator Select(XPathNavigator context, string xpath)
		{
			XPathExpression xpe = this.Compile(xpath);
			return context.Select(xpe);
		}

		/// <summary>
		/// Unlike RssDocument.SelectString, values are neither trimmed nor skipped when empty, so
		/// an empty first match is returned as it is.
		/// </summary>
		private string SelectFirstString(XPathNavigator context, params string[] xpaths) {
			foreach (string xpath in xpaths) {
				XPathNodeIterator it = this.Select(context, xpath);
				if (it.MoveNext()) {
					// it returns a String type object, so there should be no need for cast...
					string val = it.Current.Value;
					if (val != null)
						return val;
				}
			}
			return null;
		}
		
		#endregion

		#region Channel information

		/// <summary>
		/// The stored navigator itself is returned, so moving it shifts where Title, HtmlUrl and
		/// Description look.
		/// </summary>
		public XPathNavigator Channel {
			get { return this._channel; }
		}

		public string Title {
			get { return SelectFirstString(Channel, "rss:title"); }
		}

		public string HtmlUrl {
			get { return SelectFirstString(Channel, "rss:link"); }
		}

		public string Description {
			get { return SelectFirstString(Channel, "rss:description"); }
		}

		#endregion

		#region Item list (fetcher)

		/// <summary>
		/// Re-run on each access; // searches from the document root, so items anywhere in the feed
		/// are found.
		/// </summary>
		public XPathNodeIterator ItemNodes {
			get { return this.Select(this.Navigator, "//rss:item"); }
		}

		/// <summary>
		/// Uses a fresh iterator just to test for a first item.
		/// </summary>
		public bool HasItems {
			get {
				XPathNodeIterator iter = ItemNodes;
				return iter.MoveNext();
			}
		}

		#endregion

		#region Item information

		public string GetItemTitle(XPathNavigator item)
		{
			return this.SelectFirstString(item, "rss:title");
		}

		/// <summary>
		/// Permalink guid first, then link, then any guid; e.g. a guid with isPermaLink='false' and
		/// no link yields that guid.
		/// </summary>
		public string GetItemLink(XPathNavigator item)
		{
			return this.SelectFirstString(item, 
				"rss:guid[not(@isPermaLink) or @isPermaLink='true']",
				"rss:link",
				"rss:guid");
		}

		public string GetItemDescription(XPathNavigator item)
		{
			return this.SelectFirstString(item, "rss:description", "dc:description", "content:encoded");
		}

		/// <summary>
		/// dc:date is read as an XML Schema date and pubDate is passed to DateTimeRfc822.Parse;
		/// with neither, MinValue is returned.
		/// </summary>
		public DateTime GetDateTime(XPathNavigator item)
		{
			string dateStr = null;
			dateStr = this.SelectFirstString(item, "dc:date");
			if (dateStr != null)
				return XmlConvert.ToDateTime(dateStr);
			dateStr = this.SelectFirstString(item, "rss:pubDate");
			if (dateStr != null)
				return DateTimeRfc822.Parse(dateStr);
			return DateTime.MinValue;
		}

		public string GetItemCreator(XPathNavigator item)
		{
			return this.SelectFirstString(item, "dc:creator");
		}

		public string GetItemSubject(XPathNavigator item)
		{
			return this.SelectFirstString(item, "dc:subject", "rss:category");
		}
		#endregion
	}
}
