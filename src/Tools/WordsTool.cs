/*
 * Lists every dictionary word that uses all the given letters, with a space standing for a joker,
 * and reports for each word which positions a joker fills. GetAnagrams starts a depth-first walk
 * of the DAWG chosen by odsNum. Search tries each child letter, and EndSearch takes a tile from a
 * shared count table, recurses, and puts the tile back. Results go into a set, so a word reached
 * through different tile choices appears only once. Joker positions are recomputed per word
 * afterwards, and the list is sorted alphabetically ignoring case.
 */
using System.Collections.Generic;
using System.Linq;
using Board;
using Dawg;
using Utils;

namespace Tools
{

public class WordsTool
{	
	public static List<Pair<string, List<int>>> GetSortedAnagrams(string letters, bool removeBaseWord, int odsNum)
	{
		// removeBaseWord drops only a result exactly equal to the input string, case-sensitively.
		var anagrams = GetAnagrams(letters, odsNum)
			.Where(solution => !removeBaseWord || !solution.Equals(letters))
			.Select(solution => new Pair<string, List<int>>(solution, GetJokersIndices(letters, solution)));
		var anagramList = anagrams.ToList();
		anagramList.Sort(new AnagramsSortComparer());
		return anagramList;
	}

	static IEnumerable<string> GetAnagrams(string letters, int odsNum) {
		ISet<string> solutions = new HashSet<string>();
		var jokerIndices = new List<int>();
		var handLetters = new HandLetters(letters, letters.Length).NewHandTable;

		Search(
			"", Dawg.WordsList.GetDawgRoot(odsNum), letters.Length,
			solutions,
			jokerIndices, true, handLetters, odsNum);
		
		return solutions;
	}

	static void Search(
		string partialWord, int node, int forceUsedLettersNumber, 
		ISet<string> solutions, 
		List<int> jokerIndices, bool isAnchorSquare, Dictionary<char, int> handLetters, int odsNum
	) {
		// A word counts only when the node is terminal, at least one letter has been placed, and
		// every tile is used. For the letters "ABC", only three-letter words qualify.
		if (Dawg.WordsList.IsTerminal(node) && !isAnchorSquare && forceUsedLettersNumber == 0) {
			solutions.Add(partialWord);
			return;
		}
		
		// With no tiles left, no longer word can be built, so the branch stops.
		if (forceUsedLettersNumber <= 0) return;

		int nbChildren = Dawg.WordsList.GetChildrenNumber(node, odsNum);
		for (int childIndex = 0; childIndex < nbChildren; childIndex++) {
			int child = Dawg.WordsList.GetChildAt(node, childIndex, odsNum);
			char character = Dawg.WordsList.GetChar(child);

			bool hasChar = handLetters.ContainsKey(character) && handLetters[character] > 0;
			bool hasJoker = handLetters.ContainsKey(' ') && handLetters[' '] > 0;
			// Skips child letters that neither a matching tile nor a joker can supply.
			if (!hasChar && !hasJoker) continue;
			
			// Clone ; we don't want to modify the original list
			var newJokerIndices = new List<int>(jokerIndices);

			// When both a real tile and a joker can supply the letter, both branches are explored;
			// the solution set removes the duplicates.
			if (hasChar)
			{
				EndSearch(
					character, character, child, forceUsedLettersNumber, partialWord, solutions,
					newJokerIndices, handLetters, odsNum
				);
			}
			
			if (hasJoker)
			{
				char jokerChar = ' ';
				// Save the index of the joker to be able to display it differently in the UI
				newJokerIndices.Add(partialWord.Length);
				EndSearch(
					jokerChar, character, child, forceUsedLettersNumber, partialWord, solutions, 
					newJokerIndices, handLetters, odsNum
				);
			}
		}
	}

	static void EndSearch(
		char handChar,
		char character,
		int child,
		int forceUsedLettersNumber,
		string partialWord,
		ISet<string> solutions,
		List<int> newJokerIndices,
		Dictionary<char, int> handLetters, 
		int odsNum
	)
	{
		// The count is lowered before the recursion and raised after it, so sibling branches see
		// the table unchanged; without the restore, later branches would miss tiles.
		handLetters[handChar] -= 1;
		Search(
			partialWord + character, child, forceUsedLettersNumber - 1, 
			solutions, 
			newJokerIndices, false, handLetters, odsNum
		);
		handLetters[handChar] += 1;
	}

	/// <summary>
	/// Assigns real tiles greedily from left to right, and any character whose count is used up
	/// counts as a joker. For the letters "AB " and the word "ABA", the counts for A and B fall to
	/// 0, so the second A, at index 2, is a joker.
	/// </summary>
	static List<int> GetJokersIndices(string baseLetters, string word)
	{
		var jokerIndices = new List<int>();
		var handLetters = new HandLetters(baseLetters, baseLetters.Length).NewHandTable;

		for (int i = 0; i < word.Length; i++)
		{
			char character = word[i];
			int charNumber = handLetters.ContainsKey(character) ? handLetters[character] : 0;

			if (charNumber <= 0) // Joker
			{
				jokerIndices.Add(i);
			}
			
			if (handLetters.ContainsKey(character))
			{
				handLetters[character] = charNumber - 1;
			}
			else
			{
				// A character not in the hand gets a negative count, so every repeat of it is also
				// marked as a joker.
				handLetters.Add(character, charNumber - 1);
			}
		}
		
		return jokerIndices;
	}

	class AnagramsSortComparer : IComparer<Pair<string, List<int>>>
	{
		public int Compare(Pair<string, List<int>> anagram1, Pair<string, List<int>> anagram2)
		{
			AssertTool.AssertNotNull(anagram1);
			AssertTool.AssertNotNull(anagram2);
			
			return string.Compare(anagram1.first, anagram2.first, System.StringComparison.OrdinalIgnoreCase);
		}
	}
}

}
