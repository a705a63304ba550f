/*
 * Enumerations for how an SGML attribute must be present and which declared value type it has.
 */
namespace Solveto.Sgml
{
	public enum AttributePresence
	{
		DEFAULT,
		FIXED,
		REQUIRED,
		IMPLIED
	}

	public enum AttributeType
	{
		DEFAULT,
		CDATA,
		ENTITY,
		ENTITIES,
		ID,
		IDREF,
		IDREFS,
		NAME,
		NAMES,
		NMTOKEN,
		NMTOKENS,
		NUMBER,
		NUMBERS,
		NUTOKEN,
		NUTOKENS,
		NOTATION,
		ENUMERATION
	}
}
