/*
 * Distinguishes three kinds of SGML literal content.
 */
namespace Solveto.Sgml
{
	#region LiteralType

	public enum LiteralType
	{
		CDATA,
		SDATA,
		PI
	}

	#endregion
}
