/*
 * How often an item in an SGML content model may occur.
 */
namespace Solveto.Sgml
{
	#region Occurrence

	public enum Occurrence
	{
		Required,
		Optional,
		ZeroOrMore,
		OneOrMore
	}

	#endregion
}
