/*
 * Spectator player info that passes its player id on to the base class.
 */
using Game;
using Utils;

namespace ClientServer
{
    public class ClassicSpecPlayerInfo : BaseSpecPlayerInfo
    {
        public ClassicSpecPlayerInfo(string playerId) : base(playerId)
        {
        }
    }
}
