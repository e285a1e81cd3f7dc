/*
 * Loads forward and reversed word graphs for dictionary versions 8 and 9 from streaming assets and
 * answers word queries against them. LoadDawgAsync reads the four files and either returns the
 * number of a version whose file is missing or builds the Dawg objects on a worker thread. The
 * dictionaries stay null until Build runs, so every query needs a finished load first. Pattern
 * queries wrap a word in '$' markers with '?' wildcards, choose the forward or reversed graph, and
 * filter the matches by vocabulary level. Node helpers let callers walk a graph child by child.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Tools;
using Utils;

namespace Dawg
{
    public static class WordsList
    {
        /// <summary>
        /// Keyed by version number; Build fills keys 8 and 9, and GetDawg returns null for any
        /// other key.
        /// </summary>
        private static Dictionary<int, Dawg> Dawgs { get; set; }
        private static Dictionary<int, Dawg> ReverseDawgs { get; set; }
        /// <summary>
        /// Candidate letters that Subwords tries for each '?' in a pattern.
        /// </summary>
        private const string AUTHORIZED_LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string BaseFolder = "Dawg";
        
        /// <summary>
        /// Returns null on success, or the version number of a missing file. Forward files are
        /// checked before reverse files. For example, if both forward files exist but the reverse
        /// version 9 file is missing, the result is 9.
        /// </summary>
        public static async Task<int?> LoadDawgAsync()
        {
            const int wordsDawgFilePathOdsPrevious = 8;
            const int wordsDawgFilePathOdsLast = 9;
            const int wordsDawgReverseFilePathOdsPrevious = 8;
            const int wordsDawgReverseFilePathOdsLast = 9;
            
            string wordsDawgFilePathPrevious = Path.Combine(BaseFolder, $"words_dawg_ods_{wordsDawgFilePathOdsPrevious}.txt");
            string wordsDawgFilePathLast = Path.Combine(BaseFolder, $"words_dawg_ods_{wordsDawgFilePathOdsLast}.txt");
            string wordsDawgReverseFilePathPrevious = Path.Combine(BaseFolder, $"words_dawg_reverse_ods_{wordsDawgReverseFilePathOdsPrevious}.txt");
            string wordsDawgReverseFilePathLast = Path.Combine(BaseFolder, $"words_dawg_reverse_ods_{wordsDawgReverseFilePathOdsLast}.txt");
            
            byte[] previousOdsVersionBytes = await Definitions.WordsDefinitions.ReadStreamingAssetBytesAsync(wordsDawgFilePathPrevious);
            byte[] lastOdsVersionBytes = await Definitions.WordsDefinitions.ReadStreamingAssetBytesAsync(wordsDawgFilePathLast);
            byte[] previousOdsVersionReverseBytes = await Definitions.WordsDefinitions.ReadStreamingAssetBytesAsync(wordsDawgReverseFilePathPrevious);
            byte[] lastOdsVersionReverseBytes = await Definitions.WordsDefinitions.ReadStreamingAssetBytesAsync(wordsDawgReverseFilePathLast);

            if (previousOdsVersionBytes == null || lastOdsVersionBytes == null)
            {
                return previousOdsVersionBytes == null ? wordsDawgFilePathOdsPrevious : wordsDawgFilePathOdsLast;
            }
            
            if (previousOdsVersionReverseBytes == null || lastOdsVersionReverseBytes == null)
            {
                return previousOdsVersionReverseBytes == null ? wordsDawgReverseFilePathOdsPrevious : wordsDawgReverseFilePathOdsLast;
            }
            
            // The graphs are parsed from the byte arrays already read, on a thread-pool thread, so
            // the caller's thread is not held during parsing.
            await Task.Run(() =>
            {
                using var previousOdsVersionStream = new MemoryStream(previousOdsVersionBytes, writable: false);
                using var lastOdsVersionStream = new MemoryStream(lastOdsVersionBytes, writable: false);
                using var previousOdsVersionReverseStream = new MemoryStream(previousOdsVersionReverseBytes, writable: false);
                using var lastOdsVersionReverseStream = new MemoryStream(lastOdsVersionReverseBytes, writable: false);
                Build(previousOdsVersionStream, lastOdsVersionStream, previousOdsVersionReverseStream, lastOdsVersionReverseStream);
            });
            
            return null;
        }
        
        public static int GetDawgRoot(int odsNum)
        {
            return GetDawg(odsNum).Root;
        }

        public static void Build(Stream previousOdsVersionStream, Stream lastOdsVersionStream, Stream previousOdsVersionReverseStream, Stream lastOdsVersionReverseStream)
        {
            // Both dictionaries are recreated with null entries first. If an IOException stops the
            // build part way, it is only logged: the graphs built so far stay and the rest remain
            // null.
            Dawgs = new Dictionary<int, Dawg> { { 8, null }, {9, null} };
            ReverseDawgs = new Dictionary<int, Dawg> { { 8, null }, {9, null} };
            try
            {
                Dawgs[8] = new Dawg(StreamTool.GetInts(previousOdsVersionStream));
                Dawgs[9] = new Dawg(StreamTool.GetInts(lastOdsVersionStream));
                ReverseDawgs[8] = new Dawg(StreamTool.GetInts(previousOdsVersionReverseStream));
                ReverseDawgs[9] = new Dawg(StreamTool.GetInts(lastOdsVersionReverseStream));
            }
            catch (IOException e)
            {
                Logger.Log(e.ToString());
            }
        }
        
        public static void GetAllWords(List<string> words)
        {
            // Walks the whole version 9 forward graph from its root.
            GetAllWords(words, "", GetDawgRoot(9), 9);
        }

        /// <summary>
        /// Depth-first walk. Each child appends its letter to baseWord, and the word is collected
        /// when that node can end a word. The walk then descends below the child, so each word is
        /// listed before its longer extensions.
        /// </summary>
        public static void GetAllWords(List<string> words, string baseWord, int node, int odsNum)
        {
            int length = GetChildrenNumber(node, odsNum);
            for (int i = 0; i < length; i++)
            {
                int newNode = GetChildAt(node, i, odsNum);
                string newBaseWord = baseWord + GetChar(newNode).ToString();
                if (IsTerminal(newNode))
                {
                    words.Add(newBaseWord);
                }
                GetAllWords(words, newBaseWord, newNode, odsNum);
            }
        }
        
        // symbol $ for beginning and end of a word, see Dawg.cs
        public static IEnumerable<string> GetPossibleWords(string prefix, string suffix, int odsNum, VocLevel vocLevel)
        {
            const char SYMBOL = '?';
            // For prefix "CR" and suffix "PE" the pattern is "$CR?PE$", with one unknown letter
            // between the fixed parts.
            string pattern = "$" + prefix + SYMBOL + suffix + "$";
            return GetWords(odsNum, vocLevel, pattern);
        }

        private static Dawg GetDawg(int odsNum)
        {
            // GetValueOrDefault gives null for a version other than 8 or 9, and the callers use
            // the result without a check.
            return Dawgs.GetValueOrDefault(odsNum);
        }
        
        private static Dawg GetReverseDawg(int odsNum)
        {
            return ReverseDawgs.GetValueOrDefault(odsNum);
        }

        public static bool DoesWordExist(string word, int odsNum)
        {
            return GetDawg(odsNum).Contains(word);
        }
        
        public static bool IsNewInLastOds(string word)
        {
            // True only for words present in version 9 and absent from version 8.
            return DoesWordExist(word, 9) && !DoesWordExist(word, 8);
        }

        // word is complete with extensionLetters added in front, eg. CRUPE with 6 extended letters remaining : result will be includes ???????????CRUPE
        public static IEnumerable<string> GetPossibleWordsFrontExtended(string word, int extensionLettersNumber, int odsNum, VocLevel vocLevel)
        {
            string extensionLettersPattern = "";
            // Appends extensionLettersNumber '?' characters; with 2 and CRUPE the pattern becomes
            // "$??CRUPE$".
            for (int i = 0; i < extensionLettersNumber; i++)
            {
                const char symbol = '?';
                extensionLettersPattern += symbol;
            }

            string pattern = "$" + extensionLettersPattern + word + "$";
            return GetWords(odsNum, vocLevel, pattern);
        }
        
        /// <summary>
        /// An iterator: nothing is searched until the caller enumerates the result, and it reads
        /// the graphs as they are at that time.
        /// </summary>
        private static IEnumerable<string> GetWords(int odsNum, VocLevel vocLevel, string pattern)
        {
            // Splitting on '?' and dropping empty pieces leaves the fixed parts. With exactly two
            // parts and a shorter left part, the reversed pattern is searched in the reverse
            // graph. E.g. "$??CRUPE$" splits into "$" and "CRUPE$" (1 < 6), so the reverse graph
            // is used, while "$CRUPE??$" gives "$CRUPE" and "$" and stays forward.
            string[] splittedPattern = pattern.Split('?', StringSplitOptions.RemoveEmptyEntries);
            bool useReverse = splittedPattern.Length == 2 && splittedPattern[0].Length < splittedPattern[1].Length;
            string reversedPattern = useReverse ? pattern.Reverse() : pattern;
            
            IEnumerable<string> words = (useReverse ? GetReverseDawg(odsNum) : GetDawg(odsNum)).Subwords(AUTHORIZED_LETTERS, reversedPattern);
            foreach (string conjugatedWord in words)
            {
                // Matches from a reverse search are reversed back before the vocabulary level
                // check, so callers always get words in reading order.
                string word = useReverse ? conjugatedWord.Reverse() : conjugatedWord;
                if (YoungVoc.IsIncludedInWordLevel(word, vocLevel)) 
                {
                    yield return word;
                }
            }
        }
        
        // word is complete with extension letters added in back, eg. CRUPE with 6 extended letters remaining : result will be include CRUPE?????????? 
        public static IEnumerable<string> GetPossibleWordsBackExtended(string word, int extensionLettersNumber, int odsNum, VocLevel vocLevel)
        {
            string extensionLettersPattern = "";
            for (int i = 0; i < extensionLettersNumber; i++)
            {
                extensionLettersPattern += '?';
            }

            // symbol $ for beginning and end of a word, see Dawg.cs
            string pattern = "$" + word + extensionLettersPattern + "$";
            return GetWords(odsNum, vocLevel, pattern);
        }
        
        public static char GetChar(int node)
        {
            return Dawg.GetChar(node);
        }

        public static bool IsTerminal(int node)
        {
            return Dawg.CanTerminate(node);
        }
    
        /// <summary>
        /// Follows one matching child per letter from the root. It returns the final node, or -1
        /// when a letter has no matching child, including when a node has no children at all. An
        /// empty word returns the root.
        /// </summary>
        public static int GetNodeForWord(string word, int odsNum)
        {
            int node = GetDawgRoot(odsNum);
            foreach (char character in word)
            {
                int childrenNumber = GetChildrenNumber(node, odsNum);
                for (int i = 0; i < childrenNumber; i++)
                {
                    int childNode = GetChildAt(node, i, odsNum);
                    if (GetChar(childNode) == character)
                    {
                        node = childNode;
                        break;
                    }

                    // Reached only when the last child also failed to match, which marks the whole
                    // lookup as failed.
                    if (i == childrenNumber - 1)
                    {
                        node = -1;
                        break;
                    }
                }

                if (node == -1 || childrenNumber == 0)
                {
                    return -1;
                }
            }

            return node;
        }
        
        public static int GetChildrenNumber(int parent, int odsNum)
        {
            return GetDawg(odsNum).GetChildrenNumber(parent);
        }
        
        public static int GetChildAt(int parent, int index, int odsNum)
        {
            return GetDawg(odsNum).GetChildAt(parent, index);
        }
    }
}
