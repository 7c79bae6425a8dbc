/*
 * Declares an empty class with no members in the SupportedGames namespace.
 */
namespace EvviZa.SupportedGames
{
    public class DiabloIV
    {

    }
}
