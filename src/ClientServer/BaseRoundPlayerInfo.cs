/*
 * Holds a per-player flag for readiness for the next round; only derived types can construct it,
 * and the flag starts false by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace ClientServer {
    public class BaseRoundPlayerInfo {
        protected BaseRoundPlayerInfo(bool isReadyForNextRound = false) {
            IsReadyForNextRound = isReadyForNextRound;
        }
        
        public bool IsReadyForNextRound { get; set; }
    }
}
