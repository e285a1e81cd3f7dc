/*
 * Pairs a word with a weight that can be built up over time, and orders solutions by descending
 * weight, falling back to the word's own ordering when weights tie.
 */
using System;
using Utils;
using Newtonsoft.Json;
using Serializable = System.SerializableAttribute;

namespace Board
{
    [@Serializable]
    public sealed class WeightedSolution : IComparable<WeightedSolution>
    {
        [JsonProperty("weight")]
        public int Weight
        {
            get;
            set;
        }

        [JsonProperty("word")]
        public NewWord NewWord
        {
            get;
            set;
        }

        public WeightedSolution()
        { }

        public WeightedSolution(NewWord newWord, int weight = 0)
        {
            NewWord = newWord;
            Weight = weight;
        }

        /// <summary>
        /// A higher weight sorts first. For example, comparing a weight of 5 against 3 returns -1.
        /// </summary>
        public int CompareTo(WeightedSolution other)
        {
            if (other.Weight < Weight)
            {
                return -1;
            }
            else if (other.Weight > Weight)
            {
                return 1;
            }
            return NewWord.CompareTo(other.NewWord);
        }

        public void AddValue(int weight)
        {
            // The weight accumulates across calls; a negative argument lowers it.
            Weight += weight;
        }

        public override string ToString()
        {
            return NewWord.ToDebugString();
        }
    }
}
