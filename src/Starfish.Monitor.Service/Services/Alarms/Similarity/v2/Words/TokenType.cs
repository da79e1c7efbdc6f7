/*
 * Token categories for word-level tokenizing, including an end-of-input marker.
 */
namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
    public enum TokenType
    {
        EOF,
        WhiteSpace,
        Word,
        Punctation,
        NumberLike
    }
}
