using System;
using System.Xml.Serialization;

namespace Solveto.RegSvc
{

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://solveto.co.jp/Regist")]
	public class OrderState
	{
		
		/// <remarks/>
		public StateValues State;
		
		/// <remarks/>
		public string StateDetail;
		
		/// <remarks/>
		public System.DateTime Expire;
		
		/// <remarks/>
		public System.DateTime Now;
		
		/// <remarks/>
		public int id;
		
		/// <remarks/>
		public System.Xml.XmlElement appSettings;
	}
}
