/*
 * Holds one board square: an uppercase letter or a space, a joker flag, and a flag for letters
 * placed through user input, serialized to JSON under snake-case names.
 */
using Newtonsoft.Json;
using System;
using Tools;
using UnityEngine;

namespace Board
{
    [Serializable]
    public class BoardLetter
    {
        public BoardLetter()
        {
            Letter = ' ';
            IsJoker = false;
            IsUserAdded = false;
        }
        public BoardLetter(char letter, bool isJoker, bool isUserAdded = false)
        {
            Letter = letter;
            IsJoker = isJoker;
            IsUserAdded = isUserAdded;
            AssertTool.AssertIsTrue(Letter >= 'A' && Letter <= 'Z' || Letter == ' ');
        }

        /// <summary>
        /// The copy always drops IsUserAdded, so a copied user letter becomes an ordinary tile.
        /// </summary>
        public BoardLetter(BoardLetter boardLetter) : this(boardLetter.Letter, boardLetter.IsJoker, false)
        {
        }

        [JsonProperty("is_joker")] public bool IsJoker { get; set; }
        [ JsonIgnore] public bool IsNotSetJoker => IsJoker && Letter == ' ';
        /// <summary>
        /// A user-added square is never empty, even with a space as its letter.
        /// </summary>
        [ JsonIgnore] public bool IsEmpty => Letter == ' ' && !IsUserAdded;
        [JsonProperty("is_user_added")] public bool IsUserAdded { get; set; }
        [JsonProperty("letter")] public char Letter { get; set; }

        public override string ToString()
        {
            return Letter.ToString();
        }
    }
}
