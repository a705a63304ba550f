/*
 * Fetches web resources over a request whose proxy, credentials, timeout and user agent carry over
 * to the next request, and reads the response as raw bytes, decoded HTML text, an XML document or
 * an RSS navigator. Open replaces the current request and clears every cached result. GetResponse
 * runs the request once, and later readers reuse that response. Feed discovery parses an HTML page
 * as XML, tries several XPath searches for candidate feed links, and fetches each candidate to
 * check its root element. It wraps the confirmed feeds in an OPML outline, or asks a remote
 * service when none are found.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Text;
using Microsoft.Win32;
using Solveto.Xml;
using Solveto.Windows.Forms;
using Solveto;
using Solveto.RssSvc;
using System.Web.Services.Protocols;

namespace Solveto.Net {
	/// <summary>
	/// Keeps one request and its cached response, byte buffer and decoded string; Dispose closes
	/// the response.
	/// </summary>
	public class WebLoader : IDisposable {

		const string XPathRssLink = "head/link[@rel='alternate' and @type='application/rss+xml']/@href";
		const string XPathRssLink0 = "head/link[@rel='alternate' and @type='text/xml']/@href";
		/// <summary>
		/// Anchor hrefs where nothing follows the first ".xml", ".rss" or ".rdf", so the href ends
		/// with that extension.
		/// </summary>
		const string XPathRssExt = "//a/@href["
			+ "(contains(.,'.xml') and substring-after(.,'.xml') ='') or "
			+ "(contains(.,'.rss') and substring-after(.,'.rss') ='') or "
			+ " (contains(.,'.rdf') and substring-after(.,'.rdf') ='')]";
		/// <summary>
		/// Anchor hrefs that contain "xml", "rss" or "rdf" in any letter case; translate lowercases
		/// only ASCII capitals, because XPath 1.0 has no lower-case function.
		/// </summary>
		const string XPathRssName = "//a/@href[contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') ,'xml') or contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),'rss') or contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),'rdf')]";


		/// <summary>
		/// Also serves as the prototype whose settings CreateRequest copies onto the next request.
		/// </summary>
		public WebRequest Request = null;
		private WebResponse _Response = null ;
		private byte[] _ResultBuffer = null ;
		private String _ResultString = null;
		/// <summary>
		/// Not cleared by Close, so the encoding found for one page is passed as the starting value
		/// when the next HTML page is decoded.
		/// </summary>
		private System.Text.Encoding Encoding = null ;

		public WebLoader(){
		}
		public WebLoader(string url){
			this.Open(url);
		}
		public WebLoader(Uri uri){
			this.Open(uri);
		}
		public WebLoader(WebRequest request){
			this.Open(request);
		}
	

		public virtual void Dispose(){
			this.Close();
		}

		public void Open(string url){
			this.Open(AutoCorrectUri(url));
		}

		public static Uri AutoCorrectUri(String url){
			try {
				return new Uri(url);
			}
			catch(System.UriFormatException){
				return new Uri("http://"+url);
			}
		}
		/// <summary>
		/// The new request is built before Open(WebRequest) replaces Request, so it copies the
		/// settings of the request being replaced.
		/// </summary>
		public void Open(Uri uri){
			this.Open(this.CreateRequest(uri));
		}
		public void Open(WebRequest request){
			this.Close();
			this.Request = request;
		}

		private WebRequest CreateRequest(Uri uri){
			WebRequest req = WebRequest.Create(uri);
			this.CopySettingsTo(req);
			return req;
		}
		/// <summary>
		/// With no earlier request, the proxy comes from DefaultProxy and the timeout is set to
		/// 60000 ms; the user agent is copied only when both requests are HTTP.
		/// </summary>
		private void CopySettingsTo(WebRequest req){
			WebRequest prototype = this.Request;
			if(prototype != null){
				req.Credentials = prototype.Credentials;
				req.ConnectionGroupName = prototype.ConnectionGroupName;
				req.PreAuthenticate = prototype.PreAuthenticate;
				req.Proxy = prototype.Proxy;
				req.Timeout = prototype.Timeout;
				HttpWebRequest httpReq = req as HttpWebRequest;
				HttpWebRequest httpPrototype = prototype as HttpWebRequest;
				if(httpReq!=null && httpPrototype!=null){
					httpReq.UserAgent = httpPrototype.UserAgent;
				}
			}
			else {
				DefaultProxy.Initialize(req);
				req.Timeout = 60000;
			}
		}
		/// <summary>
		/// Same copy for a web service client; the user agent is not copied, and without a
		/// prototype the client keeps its own timeout.
		/// </summary>
		private void CopySettingsTo(HttpWebClientProtocol req){
			WebRequest prototype = this.Request;
			if(prototype != null){
				req.Credentials = prototype.Credentials;
				req.ConnectionGroupName = prototype.ConnectionGroupName;
				req.PreAuthenticate = prototype.PreAuthenticate;
				req.Proxy = prototype.Proxy;
				req.Timeout = prototype.Timeout;
			}
			else {
				DefaultProxy.Initialize(req);
			}
		}

		public bool IsHttpWebRequest {
			get { return this.Request is HttpWebRequest; }
		}
		public string UserAgent { 
			get {
				HttpWebRequest httpReq = this.Request as HttpWebRequest;
				return httpReq == null ? null : httpReq.UserAgent;
			} 
			// Requires Request to be an HttpWebRequest; any other request type makes the cast
			// throw.
			set { 
				((HttpWebRequest)this.Request).UserAgent = value;
			} 
		}

		/// <summary>
		/// The network call happens on the first use only; every reader below shares this response
		/// until Open or Dispose closes it.
		/// </summary>
		public WebResponse GetResponse(){
			if(_Response == null){
				_Response = Request.GetResponse();
			}
			return _Response;
		}

		public void WriteResponseTo(Stream output){
			this.WriteResponseTo(output,65536);
		}
		/// <summary>
		/// Copies in chunks until Read returns 0; the response stream is closed even on failure,
		/// while output is left open.
		/// </summary>
		public void WriteResponseTo(Stream output,int bufferSize){
			
			WebResponse response = this.GetResponse();
			System.IO.Stream stream = response.GetResponseStream();
			try {
				byte[] buffer = new byte[bufferSize];
				while(true){
					int s = stream.Read(buffer,0,bufferSize);
					if(s==0) break;
					output.Write(buffer,0,s);
				}
			}
			finally {
				stream.Close();
			}
		}

		/// <summary>
		/// Reads the whole body into memory once and caches it, so later calls do not read the
		/// stream again.
		/// </summary>
		public byte[] GetResultBuffer(){
			if(_ResultBuffer==null){
				MemoryStream output = new MemoryStream(65536);
				WriteResponseTo(output);
				_ResultBuffer = output.ToArray();
			}
			return _ResultBuffer;
		}


		private void Close(){
			this.CloseResponse();
			this._ResultBuffer = null;
			this._ResultString = null;
		}

		private void CloseResponse(){
			if(this._Response != null){
				_Response.Close();
				_Response = null;
			}
		}


		public static HttpStatusCode GetHttpStatusCode(Exception err){
			WebException cause = err as WebException;
			if(cause != null){
				HttpWebResponse resp = cause.Response as HttpWebResponse;
				if(resp!=null){
					return resp.StatusCode;
				}
			}
			// 0 is not a defined status code; it stands for an error that carried no HTTP
			// response.
			return (HttpStatusCode)0;
		}

		/// <summary>
		/// Acts only on a 407 proxy-authentication error. It returns true after the dialog yields a
		/// credential that is stored for DefaultProxy, and false for other errors or when no
		/// credential is entered.
		/// </summary>
		public static bool HandleError(IWin32Window owner,Exception err){
			HttpStatusCode code = GetHttpStatusCode(err);
			if(code == HttpStatusCode.ProxyAuthenticationRequired){
				LoginDialog dlg = new LoginDialog();
				try {
					dlg.Text = Resources.GetString("ProxyLoginTitle");
					dlg.ShowDialog(owner);
					NetworkCredential cred = dlg.Credential;
					if(cred != null){
						DefaultProxy.ProxyCredentials = cred;
						return true;
					}
				}
				finally {
					if(dlg != null) dlg.Dispose();
				}
			}
			return false;
		}


		/// <summary>
		/// Only text/html is decoded; for any other content type this returns null and caches
		/// nothing.
		/// </summary>
		public string GetResultString(){
			if(_ResultString != null){
				return _ResultString;
			}

			switch(this.ContentTypeBase){
				case "text/html":
					_ResultString = this.GetHtmlText();
					break;
			}
			return _ResultString;
		}

		public string ContentTypeBase {
			get {
				WebResponse response = this.GetResponse();
				return ContentTypeBaseFromContentType(response.ContentType);
			}
		}

		/// <summary>
		/// Drops parameters, for example "text/html; charset=utf-8" becomes "text/html"; a value
		/// without ';' is returned untrimmed.
		/// </summary>
		public static string ContentTypeBaseFromContentType(string contentType){
			int i = contentType.IndexOf(";");
			if(i>=0){
				contentType = contentType.Substring(0,i).Trim();
			}
			return contentType;
		}


		/// <summary>
		/// Looks up the content type in the Windows registry MIME database and returns null when
		/// the type is not registered there.
		/// </summary>
		public String Extension {
			get {
				string mediatype = this.ContentTypeBase;
				RegistryKey regkey = Registry.ClassesRoot.OpenSubKey("MIME\\Database\\Content Type\\"+mediatype);
				if(regkey==null) return null;
				try {
					return (string)regkey.GetValue("Extension");
				}
				finally { regkey.Close(); }
			}
		}


		private String GetHtmlText(){
			byte[] data = GetResultBuffer();
			// The encoding is detected from the bytes, with the previous page's encoding as the
			// starting value; if none is found, the system's default ANSI code page is used.
			Encoding = HtmlReader.GetHtmlEncoding(data,Encoding);
			if(Encoding ==null) Encoding = System.Text.Encoding.Default;
			return Encoding.GetString(data);
		}

		public XmlDocument GetHtmlAsXml(){
			string html = GetResultString();
			return HtmlReader.CreateXmlDocumentFromString(html);
		}
		public XPathNavigator GetHtmlAsNavigator(){
			string html = GetResultString();
			return HtmlReader.CreateNavigatorFromString(html);
		}


		/// <summary>
		/// Uses no DTD validation and a null resolver, so no external DTDs or entities are fetched.
		/// XPathDocument loads everything in its constructor, which lets the finally block close
		/// the readers and the stream right away.
		/// </summary>
		public XPathDocument GetXPathDocument(){
			WebResponse response = GetResponse();
			System.IO.Stream stream = response.GetResponseStream();
			XmlAutoCorrectStream correct = new XmlAutoCorrectStream(stream);
			XmlTextReader xmltext = new XmlTextReader(correct);
			xmltext.XmlResolver = null;
			XmlValidatingReader xml = new XmlValidatingReader(xmltext);
			xml.ValidationType = ValidationType.None ;
			xml.XmlResolver = null;
			try {
				return new XPathDocument(xml);
			}
			finally {
				xml.Close();
				xmltext.Close();
				correct.Close();
				stream.Close();
			}

		}

		/// <summary>
		/// Same parsing setup as GetXPathDocument, with resolvers turned off on both the reader and
		/// the document.
		/// </summary>
		public XmlDocument GetXmlDocument(){
			WebResponse response = GetResponse();
			System.IO.Stream stream = response.GetResponseStream();
			XmlDocument xmldoc = new XmlDocument();
			XmlAutoCorrectStream correct = new XmlAutoCorrectStream(stream);
			XmlValidatingReader xml = new XmlValidatingReader(new XmlTextReader(correct));
			xml.ValidationType = ValidationType.None ;
			xml.XmlResolver = null;
			xmldoc.XmlResolver = null;
			try {
				xmldoc.Load(xml);
			}
			finally {
				xml.Close();
				correct.Close();
				stream.Close();
			}
			return xmldoc;
		}

		public RssNavigator GetRssNavigator(){
			XPathDocument doc = this.GetXPathDocument();
			return new RssNavigator(doc);
		}


		/// <summary>
		/// Only HTML pages are searched; XML, plain text and other types return null.
		/// </summary>
		public XmlNode RssAutoDiscovery(){
			switch(this.ContentTypeBase){
				case "text/xml":
					break;
				case "text/plain":
					break;
				case "text/html":
					return this.RssAutoDiscoveryForHtml();
				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Tries the searches from most to least specific and stops at the first that yields a
		/// confirmed feed: head links typed as RSS, then head links typed text/xml, then same-host
		/// anchors, then other-host anchors, and finally the remote lookup service.
		/// </summary>
		private XmlNode RssAutoDiscoveryForHtml(){
			XmlDocument html = this.GetHtmlAsXml();
			XmlElement root = html.DocumentElement;
			XmlNode node = this.RssAutoDiscoveryForHtml(root,XPathRssLink,true,true);
			if(node != null) return node;
			node = this.RssAutoDiscoveryForHtml(root,XPathRssLink0,true,true);
			if(node != null) return node;
			node = this.RssAutoDiscoveryForHtml(root,true,false);
			if(node != null) return node;
			node = this.RssAutoDiscoveryForHtml(root,false,true);
			if(node != null) return node;
			return this.RssFindUrlsFromServer();
		}
		/// <summary>
		/// The extension search runs before the looser name search for the same host filter.
		/// </summary>
		private XmlNode RssAutoDiscoveryForHtml(XmlElement html,bool fSameHost,bool fExternalHost){
			XmlNode node = this.RssAutoDiscoveryForHtml(html,XPathRssExt,fSameHost,fExternalHost);
			if(node!=null) return node;
			node = this.RssAutoDiscoveryForHtml(html,XPathRssName,fSameHost,fExternalHost);
			return node;
		}
		/// <summary>
		/// Builds an OPML document with an opml root, a head title taken from the page when it has
		/// one, and a body holding one outline per confirmed feed. The writer is created only when
		/// the first candidate passes, so a search with no confirmed feeds returns null and the
		/// caller moves on to the next search.
		/// </summary>
		private XmlNode RssAutoDiscoveryForHtml(XmlElement html,string xpath,bool fSameHost,bool fExternalHost){
			StringWriter buf = null;
			XmlTextWriter writer = null;
			Uri responseUri = this.GetResponse().ResponseUri;
			foreach(XmlNode a in html.SelectNodes(xpath)){
				try {
					// Relative hrefs resolve against the final response URI, which can differ from
					// the request URI after a redirect; the host filters compare against that
					// final URI as well.
					System.Uri uri = new Uri(responseUri,a.Value,true);
					if(!fSameHost && uri.Host == responseUri.Host){
						continue;
					}
					if(!fExternalHost && uri.Host != responseUri.Host){
						continue;
					}
					if(!IsRss(uri)) continue;
					if(writer==null){
						buf = new StringWriter();
						writer = new XmlTextWriter(buf);
						writer.WriteStartElement("opml");
						XmlNode titleNode = html.SelectSingleNode("//title/text()");
						if(titleNode != null){
							writer.WriteStartElement("head");
							writer.WriteElementString("title",titleNode.Value);
							writer.WriteEndElement();
						}
						writer.WriteStartElement("body");
					}
					writer.WriteStartElement("outline");
					// The outline text is the inner text of the element that carries the href,
					// such as a link's label.
					System.Xml.XmlNode parentNode = (a is System.Xml.XmlAttribute) ? ((System.Xml.XmlAttribute)a).OwnerElement : a.ParentNode;
					if(parentNode != null){
						string body = parentNode.InnerText;
						if(body!=null && body!=""){
							writer.WriteAttributeString("text",body);
						}
					}
					writer.WriteAttributeString("xmlUrl",uri.AbsoluteUri);
					writer.WriteEndElement();
				}
				catch{}
			}
			// Closes body and then opml before the string is parsed back into a document.
			if(writer==null) return null;
			writer.WriteEndElement();
			writer.WriteEndElement();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(buf.GetStringBuilder().ToString());
			return doc.DocumentElement;
		}

		/// <summary>
		/// Downloads the candidate and accepts it only if its root element is named rss or RDF. Any
		/// failure to fetch or parse counts as not a feed.
		/// </summary>
		private bool IsRss(System.Uri uri){
			XmlTextReader reader = null;
			try {
				reader = new XmlTextReader(uri.AbsoluteUri);
				reader.XmlResolver = null;
				reader.MoveToContent();
				if(reader.LocalName == "rss" || reader.LocalName == "RDF") return true;
				return false;
			}
			catch(Exception){
				return false;
			}
			finally{
				if(reader != null){
					reader.Close();
				}
			}
		}


		/// <summary>
		/// Sends the original request URI, not the redirected response URI, through a service
		/// client that has the same proxy, credentials and timeout.
		/// </summary>
		private XmlNode RssFindUrlsFromServer(){
			string uri = this.Request.RequestUri.AbsoluteUri;
			RssSvc.RssSvc svc = new RssSvc.RssSvc();
			this.CopySettingsTo(svc);
			return svc.FindUrls(null,uri);
		}

		/// <summary>
		/// A shared instance with no request, so requests built from it get the default proxy and
		/// timeout.
		/// </summary>
		public static WebLoader Default = new WebLoader();

	}


}
