/*
 * The SgmlReader that HtmlReader derives from: the NuGet package SgmlReader (namespace Sgml), with what
 * HtmlReader expects of it beyond the package: the HTML DTD loaded for DocType "HTML" (the package
 * embeds it as "Html.dtd" but looks for another name), names folded to lower case (the XPaths in
 * WebLoader and UrlCache are lower case), and a NameTable, holding the names, for XPathDocument.
 */
namespace Solveto.Sgml
{
	using System;
	using System.IO;
	using System.Xml;

	public class SgmlReader : global::Sgml.SgmlReader
	{
		static global::Sgml.SgmlDtd HtmlDtd;

		XmlNameTable nameTable = new NameTable();

		public override XmlNameTable NameTable
		{
			get { return nameTable; }
		}

		// XPathDocument takes the names as they come, and XPath matches them as atoms of NameTable.
		public override string Name
		{
			get { return Atomize(base.Name); }
		}

		public override string LocalName
		{
			get { return Atomize(base.LocalName); }
		}

		public override string Prefix
		{
			get { return Atomize(base.Prefix); }
		}

		public override string NamespaceURI
		{
			get { return Atomize(base.NamespaceURI); }
		}

		string Atomize(string name)
		{
			return name == null ? null : nameTable.Add(name);
		}

		public override bool Read()
		{
			if (this.ReadState == ReadState.Initial && string.Equals(this.DocType, "HTML", StringComparison.OrdinalIgnoreCase)) {
				lock (typeof(SgmlReader)) {
					if (HtmlDtd == null) {
						using (StreamReader dtd = new StreamReader(typeof(global::Sgml.SgmlReader).Assembly.GetManifestResourceStream("Html.dtd")))
							HtmlDtd = global::Sgml.SgmlDtd.Parse(null, "HTML", dtd, null, null, new NameTable());
					}
				}
				this.Dtd = HtmlDtd;
				this.CaseFolding = global::Sgml.CaseFolding.ToLower;
			}
			return base.Read();
		}
	}
}
