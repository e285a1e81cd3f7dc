/*
 * Identity and display data of a connected player: id, names, club, rank text, several name
 * formats and licence status.
 */
namespace ClientServer
{
    public interface IOnlinePlayer
    {
        string Id { get; }

        string FirstName { get; }
        string LastName { get; }
        string Club { get; }
        string RankStr { get; }

        string CompleteName { get; }
        string CompleteInvertedName { get; }
        string TruncatedName { get; }

        bool IsNotLicencie { get; }
    }
}
