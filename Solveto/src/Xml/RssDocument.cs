/*
 * Reads channel and item fields of an RSS 0.9, 1.0 or 2.0 feed from an XmlDocument by XPath. The
 * root element decides the RSS namespace, and a namespace manager is built lazily from it. The
 * manager and the channel element are cached until DocumentElement is set again. All field getters
 * go through SelectString, which tries their XPaths in order.
 */
using System;
using System.Xml;
using System.Web;
using System.Globalization;

namespace Solveto.Xml
{
	/// <summary>
	/// Supports RSS which is accepted by XmlRpcServices.
	/// </summary>
	public class RssDocument
	{
		/// <summary>
		/// A fixed culture, so DateTime.Parse on pubDate does not depend on the current culture.
		/// </summary>
		static private CultureInfo UsCultureInfo = new CultureInfo("en-us");

		public const string Prefix = "rss";
		public const string DublinCorePrefix = "dc";
		public const string ContentPrefix = "content";

		private XmlElement root;
		private XmlElement channel;
		private XmlNamespaceManager _nsmgr;

		public RssDocument(XmlDocument doc)
		{
			this.XmlDocument = doc;
		}

		public RssDocument(XmlElement documentElement)
		{
			this.DocumentElement = documentElement;
		}

		public XmlElement DocumentElement {
			get {
				return this.root;
			}
			set {
				this.root = value; // it should preserve the actual spaces appeared in the document.
				// Both caches derive from the root, so they are cleared here and rebuilt lazily
				// for the new one.
				this._nsmgr = null;
				this.channel = null;
			}
		}

		public XmlDocument XmlDocument {
			get {
				if (this.DocumentElement == null)
					return null;
				return this.DocumentElement.OwnerDocument;
			}
			set {
				this.DocumentElement = value.DocumentElement;
			}
		}

		/// <summary>
		/// An unsupported root, a wrong RDF namespace or a null root all turn into false.
		/// </summary>
		public static bool IsRss(XmlElement root)
		{
			try {
				return GetRssNamespaceUri(root) != null;
			} catch {
				return false;
			}
		}

		private static string GetRssNamespaceUri(XmlElement root)
		{
			switch (string.IsInterned(root.LocalName)) {
			case Prefix: // RSS 0.9/1.0/2.0
				return root.NamespaceURI;
			case "RDF": // RSS 1.0
				if (root.NamespaceURI != "http://www.w3.org/1999/02/22-rdf-syntax-ns#")
					throw new ArgumentException(string.Format("<RDF> has incorrect namespace \"{0}\"", root.NamespaceURI));
				// The first child node, not the first element, must be an unprefixed channel to
				// supply the namespace; otherwise RSS 1.0 is assumed.
				if (root.ChildNodes.Count > 0 && root.FirstChild.Name.Equals("channel"))
					return root.FirstChild.NamespaceURI;
				else
					return "http://purl.org/rss/1.0/";
			default:
				throw new NotSupportedException(string.Format("Unsupported root tag: <{0}>", root.Name));
			}
		}

		private XmlNamespaceManager XmlNamespaceManager {
			get {
				if (this._nsmgr != null)
					return this._nsmgr;

				string uri = GetRssNamespaceUri(this.DocumentElement);
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(XmlDocument.NameTable);
				nsmgr.AddNamespace(Prefix, uri);
				nsmgr.AddNamespace(DublinCorePrefix, "http://purl.org/dc/elements/1.1/");
				nsmgr.AddNamespace(ContentPrefix, "http://purl.org/rss/1.0/modules/content/");
				this._nsmgr = nsmgr;
				return nsmgr;
			}
		}

		#region Channel information

		public XmlElement ChannelElement {
			get {
				// A missing channel stays null, so the lookup repeats on each access, and the
				// channel getters then fail on a null node.
				if (this.channel == null)
					this.channel = (XmlElement)this.DocumentElement.SelectSingleNode("rss:channel", this.XmlNamespaceManager);
				return this.channel;
			}
		}

		public string Title {
			get { return SelectString(ChannelElement, "rss:title"); }
		}

		public string HtmlUrl {
			get { return SelectString(ChannelElement, "rss:link"); }
		}

		public string Description {
			get { return SelectString(ChannelElement, "rss:description"); }
		}

		#endregion

		#region Items

		public XmlNodeList ItemNodes {
			// rss:item elements are not necessarily children of rss:channel.
			get { return DocumentElement.SelectNodes("//rss:item", XmlNamespaceManager); }
		}

		public string GetItemTitle(XmlNode item)
		{
			return SelectString(item, "rss:title");
		}

		/// <summary>
		/// Prefers a permalink guid, then link, then any guid; e.g. a guid with isPermaLink='false'
		/// plus a link yields the link.
		/// </summary>
		public string GetItemLink(XmlNode item)
		{
			return SelectString(item,
				"rss:guid[not(@isPermaLink) or @isPermaLink='true']",
				"rss:link",
				"rss:guid");
		}

		public string GetItemDescription(XmlNode item)
		{
			return SelectString(item, "rss:description", "dc:description", "content:encoded");
		}

		/// <summary>
		/// dc:date is read as an XML Schema date and pubDate with US culture; a malformed value
		/// throws, and with neither, MinValue is returned.
		/// </summary>
		public DateTime GetDateTime(XmlNode item)
		{
			string dateStr = null;
			dateStr = SelectString(item, "dc:date");
			if (dateStr != null)
				return XmlConvert.ToDateTime(dateStr);
			dateStr = SelectString(item, "rss:pubDate");
			if (dateStr != null)
				return DateTime.Parse(dateStr, UsCultureInfo);
			return DateTime.MinValue;
		}

		public string GetItemCreator(XmlNode item)
		{
			return SelectString(item, "dc:creator");
		}

		public string GetItemSubject(XmlNode item)
		{
			return SelectString(item, "dc:subject", "rss:category");
		}

		#endregion

		#region XmlNode/XPath Helper

		// helpers
		public string SelectString(XmlNode node, params string[] xpaths)
		{
			XmlNamespaceManager nsmgr = this.XmlNamespaceManager;
			foreach (string xpath in xpaths) {
				// Only the first node per XPath counts; blank trimmed text moves on to the next
				// XPath, so a blank title yields null.
				XmlNode n = node.SelectSingleNode(xpath, nsmgr);
				if (n != null) {
					string str = n.InnerText.Trim();
					if (str != "")
						return str;
				}
			}
			return null;
		}
		#endregion
	}
}
