/*
 * Minimal contract exposing only a player's string identifier.
 */
namespace ClientServer
{
    public interface IPersistentPlayerInfo
    {
        string Id { get; }
    }
}
