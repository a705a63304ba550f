/*
 * The SgmlReader that HtmlReader derives from: the NuGet package SgmlReader (namespace Sgml), with what
 * HtmlReader expects of it beyond the package: the HTML DTD loaded for DocType "HTML" (the package
 * embeds it as "Html.dtd" but looks for another name), names folded to lower case (the XPaths in
 * WebLoader and UrlCache are lower case), and a NameTable for XPathDocument.
 */
namespace Solveto.Sgml
{
	using System;
	using System.IO;
	using System.Xml;

	public class SgmlReader : global::Sgml.SgmlReader
	{
		static global::Sgml.SgmlDtd HtmlDtd;

		public SgmlReader() : base(new NameTable())
		{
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
