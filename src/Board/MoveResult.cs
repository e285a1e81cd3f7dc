/*
 * Holds a list of weighted candidate words together with the index of the chosen one, serialized
 * to JSON under the keys shown.
 */
using System;
using Game;
using Newtonsoft.Json;
using Tools;

namespace Board {

	// Handles the word played by the user or the found word in solo

	[Serializable]
	public class MoveResult {
		public MoveResult(SolutionsList solutionsList) {
			SolutionsList = solutionsList;
		}

		/// <summary>
		/// Deep-copies each word through the NewWord copy constructor and keeps its weight; a null
		/// source yields an empty list with index 0.
		/// </summary>
		internal MoveResult(MoveResult moveResult) {
			SolutionsList = new SolutionsList();
			if (moveResult != null) {
				for (int i = 0; i < moveResult.SolutionsList.Count; i++) {
					WeightedSolution solution = moveResult.SolutionsList.GetWeightedSolution(i);
					AssertTool.AssertNotNull(solution);
					SolutionsList.Add(new NewWord(solution.NewWord), solution.Weight);
				}
				ChosenWordIndex = moveResult.ChosenWordIndex;
			}
		}

		public MoveResult(SolutionsList wordsList, int chosenWordIndex) : this(wordsList) {
			ChosenWordIndex = chosenWordIndex;
		}

		[JsonProperty("solutions")]
		public SolutionsList SolutionsList { get; set; }

		[JsonProperty("chosen_word_index")]
		public int ChosenWordIndex { get; set; }

		[JsonIgnore]
		public virtual NewWord CurrentMove => SolutionsList.Get(ChosenWordIndex);

        /// <summary>
        /// Passes false as the lookup's second argument; the assertion fires when the word isn't
        /// found, which leaves the index at -1.
        /// </summary>
        public void SetWordIndexFromNewWord(NewWord newWord) {
			ChosenWordIndex = SolutionsList.IndexOf(newWord, false);
			AssertTool.AssertIsTrue(ChosenWordIndex != -1);
        }

    }

}
