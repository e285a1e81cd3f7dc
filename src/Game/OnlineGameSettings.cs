/*
 * Holds two immutable flags, public room and team play; the protected constructor means only
 * subclasses can create one.
 */
namespace Game
{
    public class OnlineGameSettings
    {
        protected OnlineGameSettings(bool isRoomPublic, bool playInTeam)
        {
            IsRoomPublic = isRoomPublic;
            PlayInTeam = playInTeam;
        }

        public bool IsRoomPublic { get; }
        public bool PlayInTeam { get; }
    }
}
