/*
 * Builds a registration code from a product name, a mail address and a 12-hex-digit machine id.
 * The letters of the two strings and the bit-mixed machine id are each mapped through the
 * 32-character table. The three results are interleaved character by character and split into
 * groups by hyphens. RegisterLocalCache compares the result with a stored product key to accept an
 * offline key.
 */
using System;
using System.Text;
using System.Globalization;

//--------------------------------------------------------
namespace ObvaDex {
//--------------------------------------------------------

/// <summary>
/// ソフトウェア登録番号の生成に使用する特殊暗号化ロジックを定義するライブラリです。
/// </summary>
partial class Scrambler {
	static char[] _charmap = {'T', 'H', 'E', '2', 'Q', 'U', 'C', 'K', '3', 'B', 'R', 'W', 'N', '4', 'F', 'X', '5', 'J', 'M', 'P', 'S', '6', 'V',
			'7', 'L', 'A', 'Z', 'Y', '8', 'D', 'G', '9'};
	private const int HyphenEvery = 6;

	internal static string Scramble(string prod, string mail, string macid) {
		// Returns null for an address without '@', an id that is not exactly 12 characters, or an
		// id that fails hex parsing, which the catch turns into null.
		if (mail.IndexOf('@') < 0) return null;
		if (macid.Length!=12) return null;		// MAC アドレスが No Adr の場合には、このメソッドは使えない!!!
		try {
			NumberStyles ns = NumberStyles.AllowHexSpecifier |
				NumberStyles.AllowLeadingWhite |
				NumberStyles.AllowTrailingWhite;

			ulong ul = ulong.Parse(macid, ns);
			return Scramble(prod, mail, ul);
		}
		catch {
			return null;
		}
	}

	private static string Scramble(string prod, string mail, ulong ul) {
		// アルファベットを,各文字１回づつの Char に変換
		string strProd = Scramble(prod);
		string strMail = Scramble(mail);
		// 数値を、アルファベットと数字の文字列に変換
		string strId = Scramble(ul);

		int nIdLen = strId.Length;
		int nProdLen = strProd.Length;
		int nMailLen = strMail.Length;
		StringBuilder s = new StringBuilder();
		// Takes one character from each string in turn until all are used up; e.g. id "AB",
		// product "C" and mail "DE" give "ACDBE".
		for (int i=0; (i<nIdLen) || (i<nProdLen) || (i<nMailLen); i++) {
			if (i < nIdLen) {
				s.Append(strId[i]);		// 違う文字列を
			}
			if (i < nProdLen) {
				s.Append(strProd[i]);	// インターリープする。
			}
			if (i < nMailLen) {
				s.Append(strMail[i]);	// インターリープする。
			}
		}
		nIdLen = s.Length;
		// After each insertion, i moves past the hyphen and six more characters while the length
		// grows by one, so 13 characters become six, hyphen, six, hyphen, one.
		for (int i=HyphenEvery; i<nIdLen; i++,nIdLen++,i+=HyphenEvery) {
			s.Insert(i, '-');	// ６文字毎にハイフンを入れる
		}
		return s.ToString();		// 文字列を戻す
	}

	private static string Scramble(string s) {
		// Non-letters are dropped, only the first seven letters count, and each letter indexes the
		// table by its offset from 'A'.
		s = s.ToUpper();
		int nLen = s.Length;
		StringBuilder r = new StringBuilder();
		for (int i=0; i<nLen; i++) {
			char c = s[i];
			if (Char.IsUpper(c)) {	// a-zA-Z だけを残し、大文字に
				int ix = c - 'A';
				r.Append(_charmap[ix]);
				if (r.Length == 7) {
					break;				// 最大７文字で打ち切り
				}
			}
		}
		return r.ToString();
	}

	private static string Scramble(ulong ul) {
		ul = ScrambleBits(ul);
		StringBuilder r = new StringBuilder();
		// Emits the value five bits at a time, lowest bits first, and stops when the remaining
		// bits are zero, so a zero value gives an empty string.
		for (; ul != 0; ul >>= 5) {
			int nIndex = (int)(ul & 0x1FUL);
			r.Append(_charmap[nIndex]);		// インデックスを数値から文字へ
		}
		return r.ToString();
	}

	private static ulong ScrambleBits(ulong ul) {
		// Keeps bits 0, 2, 4 and so on, reverses their order up to the highest set bit, and XORs
		// that into the input; e.g. 4 (binary 100) keeps 100, reverses to 001 and returns 101,
		// which is 5.
		ulong even = (ul & 0x5555555555555555UL);	// 偶数ビットだけを残す
		ulong work = 0;
		for (ulong rest = even; rest != 0; rest >>= 1) {
			work <<= 1;				// ビット順を反転する
			work |= rest & 1UL;
		}
		return work ^ ul;
	}
}

//--------------------------------------------------------
}
//--------------------------------------------------------
