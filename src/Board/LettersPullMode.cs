/*
 * Lists the two modes for drawing letters.
 */
namespace Board
{
    public enum LettersPullMode
    {
        DUPLICATE,
        NO_RULE
    }
}
