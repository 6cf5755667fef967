/*
 * Declares an empty class that holds no members or behavior.
 */
namespace DORSANEX.AbcWin
{
    class CGlobalValues
    {
    }
}
