/*
 * Kinds of declared content an SGML element may have.
 */
namespace Solveto.Sgml
{
	#region DeclaredContent

	public enum DeclaredContent
	{
		Default,
		CDATA,
		RCDATA,
		EMPTY
	}

	#endregion
}
