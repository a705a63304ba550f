/*
 * How the members of an SGML content model group combine.
 */
namespace Solveto.Sgml
{
	#region GroupType

	public enum GroupType
	{
		None,
		And,
		Or,
		Sequence
	}

	#endregion
}
