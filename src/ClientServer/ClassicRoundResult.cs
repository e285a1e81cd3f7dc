/*
 * Records one player's outcome for a round and works out which hand letters were spent, which
 * remain, and the points. A round is in one of three states: a word was validated (Word set),
 * letters were switched (no word, SwitchedLetters set), or the round was skipped (neither). The
 * contest state and the invalid-word list decide whether a validated word counts. Stored fields
 * serialize under the JSON names shown, while the derived properties are JsonIgnore and are
 * recomputed on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Board;
using Game;
using Newtonsoft.Json;
using Utils;

namespace ClientServer
{
	[Serializable]
	public class ClassicRoundResult : BaseRoundResult
	{
		public ClassicRoundResult(
			string playerId,
			DateTime? startDate,
			OnlineWord word,
			HandLetters handLetters,
			List<int> lettersOnBoardYetIndices,
			IEnumerable<char> switchedLetters,
			int timeMs,
			List<string> invalidWords,
			ContestState contestState,
			bool additionalMinuteTriggered,
			bool hasTimeExpired,
			IEnumerable<string> forfeitPlayerIds)
			: base(word, timeMs)
		{
			PlayerId = playerId;
			StartDate = startDate;
			HandLetters = handLetters;
			LettersOnBoardYetIndices = lettersOnBoardYetIndices;
			SwitchedLetters = switchedLetters;
			InvalidWords = invalidWords;
			ContestState = contestState;
			AdditionalMinuteTriggered = additionalMinuteTriggered;
			HasTimeExpired = hasTimeExpired;
			ForfeitPlayerIds = forfeitPlayerIds;
		}

		[JsonProperty("player")]
		public string PlayerId { get; set; }

		[JsonProperty("start_date")]
		public DateTime? StartDate { get; set; }

		[JsonProperty("hand_letters")]
		public HandLetters HandLetters { get; set; }

		[JsonProperty("letters_on_board_yet")]
		public List<int> LettersOnBoardYetIndices { get; set; }

		[JsonProperty("switched_letters")]
		public IEnumerable<char> SwitchedLetters { get; set; }

		[JsonProperty("invalid_words")]
		public List<string> InvalidWords { get; set; }

		[JsonProperty("contest_state")]
		public ContestState ContestState { get; set; }

		[JsonProperty("additional_minute")]
		public bool AdditionalMinuteTriggered { get; set; }

		[JsonProperty("forfeit_player_ids")]
		public IEnumerable<string> ForfeitPlayerIds { get; set; }

		[JsonProperty("has_time_expired")]
		public bool HasTimeExpired { get; set; }

		[JsonIgnore]
		public ICollection<char> HandLettersUsed
		{
			// Switched letters take precedence, and a validated word counts only if it was not
			// rightly contested; a skipped round or a rightly contested word spends nothing, so
			// the list comes back empty.
			get
			{
				ICollection<char> handLettersUsed = new List<char>();

				if (this.HasLettersBeenSwitched)
				{
					foreach (char letter in this.SwitchedLetters)
					{
						handLettersUsed.Add(letter);
					}
				}
				else if (this.HasWordBeenValidated && !this.HasBeenRightlyContested)
				{
					foreach (char letter in this.HandWordLettersUsed)
					{
						handLettersUsed.Add(letter);
					}
				}

				return handLettersUsed;
			}
		}

		[JsonIgnore]
		public ICollection<char> HandWordLettersUsed
		{
			get
			{
				ICollection<char> handWordLettersUsed = new List<char>();

				if (this.Word != null)
				{
					// Walks each position of the word, skips indices already on the board, and
					// records a joker as a space instead of its letter. Example: word "CAT" with
					// board index 1 and joker index 2 gives ['C', ' '].
					for (int idx = 0; idx < this.Word.Word.Length; ++idx)
					{
						if (!this.LettersOnBoardYetIndices.Contains(idx))
						{
							handWordLettersUsed.Add(this.Word.JokerIndices.Contains(idx) ? ' ' : this.Word.Word[idx]);
						}
					}
				}

				return handWordLettersUsed;
			}
		}

		[JsonIgnore]
		public HandLetters HandLettersUnused
		{
			get
			{
				HandLetters handLettersUnused;

				// A player who forfeited during their own turn gets a HandLetters built from the
				// letter count alone, instead of what is left of the old hand.
				if (this.ForfeitedDuringItsTurn)
				{
					handLettersUnused = new HandLetters(this.HandLetters.LettersNumber);
				}
				else
				{
					handLettersUnused = new HandLetters(this.HandLetters);

					foreach (char letter in this.HandLettersUsed)
					{
						handLettersUnused.Remove(letter);
					}
				}

				return handLettersUnused;
			}
		}

		[JsonIgnore]
		public bool HasWordBeenValidated { get { return this.Word != null; } }

		[JsonIgnore]
		public bool HasLettersBeenSwitched { get { return !this.HasWordBeenValidated && this.SwitchedLetters != null; } }

		[JsonIgnore]
		public bool HasRoundBeenSkipped { get { return !this.HasWordBeenValidated && this.SwitchedLetters == null; } }

		/// <summary>
		/// Null when no word was validated; otherwise passes the count of hand letters placed and
		/// the indices already on the board.
		/// </summary>
		[JsonIgnore]
		public NewWord BuildNewWord { get { return this.Word?.BuildNewWord(this.HandWordLettersUsed.Count, this.LettersOnBoardYetIndices); } }

		[JsonIgnore]
		public int WordPoints { get { return this.Word?.Points ?? 0; } }

		[JsonIgnore]
		public bool IsInvalid { get { return this.InvalidWords != null && this.InvalidWords.Any(); } }

		[JsonIgnore]
		public bool CanBeContested { get { return this.HasWordBeenValidated && this.ContestState == ContestState.CAN_BE_CONTESTED; } }

		/// <summary>
		/// A contest is right exactly when invalid words were reported; otherwise the contester was
		/// wrong.
		/// </summary>
		[JsonIgnore]
		public bool HasBeenWronglyContested { get { return this.ContestState == ContestState.CONTESTED && !this.IsInvalid; } }

		[JsonIgnore]
		public bool HasBeenRightlyContested { get { return this.ContestState == ContestState.CONTESTED && this.IsInvalid; } }

		[JsonIgnore]
		public bool ForfeitedDuringItsTurn { get { return this.ForfeitPlayerIds.Contains(PlayerId); } }

		#region Score computing
		/// <summary>
		/// Word points count only for a validated word that was not rightly contested, and the
		/// additional-minute amount is then added. Example: a 12-point word that was rightly
		/// contested, with the extra minute taken, gives 0 plus AdditionalMinutePenaltyPoints.
		/// </summary>
		private int ComputePlayerScore(ClassicBaseSettings settings, bool isDelayedGame)
		{
			return ((this.HasWordBeenValidated && !this.HasBeenRightlyContested) ? this.WordPoints : 0) + this.ComputePlayerPenaltiesAmount(settings, isDelayedGame);
		}

		private int ComputeOtherPlayerScore(int contestPenaltyPoints)
		{
			return this.ComputeOtherPlayerPenaltiesAmount(contestPenaltyPoints);
		}

		public int ComputePlayerPenaltiesAmount(ClassicBaseSettings settings, bool isDelayedGame)
		{
			if (!this.AdditionalMinuteTriggered)
			{
				return 0;
			}

			// Delayed games never apply this penalty; otherwise settings must really be a
			// ClassicSettings, or the cast throws.
			return isDelayedGame ? 0 : ((ClassicSettings)settings).AdditionalMinutePenaltyPoints;
		}

		public int ComputeOtherPlayerPenaltiesAmount(int contestPenaltyPoints)
		{
			// Other players are charged the contest penalty only when this player's validated word
			// was contested and turned out to be valid.
			if (!this.HasWordBeenValidated || !this.HasBeenWronglyContested)
			{
				return 0;
			}

			return contestPenaltyPoints;
		}

		public int ComputeScore(string playerId, ClassicBaseSettings settings, bool isDelayedGame)
		{
			// Picks the scoring side by comparing the round's PlayerId with the given id; for a
			// delayed game the contest penalty passed down is 0.
			return this.PlayerId.Equals(playerId) ? this.ComputePlayerScore(settings, isDelayedGame) : this.ComputeOtherPlayerScore(isDelayedGame ? 0 : ((ClassicSettings)settings).ContestPenaltyPoints);
		}
		#endregion

		public bool HasTileBeenPlayed(int lineIndex, int colIndex)
		{
			if (this.HasWordBeenValidated && !this.HasBeenRightlyContested)
			{
				SquareMove nextSquare = new SquareMove(this.Word.StartingSquare);

				// Steps square by square from the word's starting square, stopping at the word's
				// end or at an invalid square.
				for (int idx = 0; idx < this.Word.Word.Length && nextSquare.IsValid; ++idx)
				{
					if (nextSquare.LineIndex == lineIndex && nextSquare.ColIndex == colIndex)
					{
						// The tile counts as played here only if that index was not already a
						// board letter.
						return !this.LettersOnBoardYetIndices.Contains(idx);
					}

					// Gives up as soon as the current square's line or column is past the
					// target's.
					if (nextSquare.LineIndex > lineIndex || nextSquare.ColIndex > colIndex)
					{
						return false;
					}

					nextSquare.GoNext();
				}
			}

			return false;
		}
	}
}
