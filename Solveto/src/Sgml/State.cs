/*
 * Internal parser states; the trailing comments record each member's implicit integer value,
 * counting from Initial as 0.
 */
namespace Solveto.Sgml
{
    internal enum State
    {
        Initial,    // 0
        Markup,     // 1
        EndTag,     // 2
        Attr,       // 3
        AttrValue,  // 4
        Text,       // 5
        PartialTag, // 6
        AutoClose,  // 7
        CData,      // 8
        PartialText,// 9
        Eof         // 10
    }
}
