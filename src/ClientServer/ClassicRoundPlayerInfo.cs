/*
 * Two factories build a player's round state: not yet ready once the round ends, or ready for the
 * next round.
 */
namespace ClientServer
{
	public class ClassicRoundPlayerInfo : BaseRoundPlayerInfo
	{
		private ClassicRoundPlayerInfo(bool isReadyForNextRound = false) : base(isReadyForNextRound) {}

		public static ClassicRoundPlayerInfo BuildRoundEnded()
		{
			return new ClassicRoundPlayerInfo(false);
		}

		public static ClassicRoundPlayerInfo BuildIsReadyForNextRound()
		{
			return new ClassicRoundPlayerInfo(true);
		}
	}
}
