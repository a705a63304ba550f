/*
 * Declares the request modes and order states exchanged with the registration service, in its XML
 * namespace.
 */
using System.Xml.Serialization;

namespace ObvaDex.RegSvc {
	[XmlType(Namespace="http://solveto.co.jp/Regist")]
	public enum Mode {
		Verify,
		Buy,
		Renew,
		DeleteMac
	}
	[XmlType(Namespace="http://solveto.co.jp/Regist")]
	public enum StateValues {
		ServerError,	// IE 問題など
		None,			// なし
		Expired,		// 期限切れ
		Paid,			// 支払い済み
	}
}
