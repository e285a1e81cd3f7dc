/*
 * Holds the column and direction used to sort a player list, saves them in player preferences
 * under a key given by the caller, and compares two rows. The constructor restores the saved
 * choice, Select changes and saves it, and Compare orders rows by it.
 */
using System;
using System.Globalization;
using Game;
using Tools;

namespace UiUtils
{
    public sealed class PlayerListSort
    {
        private readonly string preferenceKey;

        public PlayerListColumn Column { get; private set; }
        public bool Descending { get; private set; }

        public PlayerListSort(string preferenceKey, params PlayerListColumn[] allowedColumns)
        {
            this.preferenceKey = preferenceKey;

            // The saved int packs column × 2, plus 1 for descending: 7 decodes to column 3,
            // descending. Negative or disallowed values are ignored, which leaves Column at its
            // default and ascending.
            int encodedSort = PlayerPrefsTool.GetInt(preferenceKey, 0);
            PlayerListColumn column = (PlayerListColumn)(encodedSort / 2);
            if (encodedSort >= 0 && Array.IndexOf(allowedColumns, column) >= 0)
            {
                Column = column;
                Descending = encodedSort % 2 == 1;
            }
        }

        public void Select(PlayerListColumn column)
        {
            // Picking the current column again flips the direction; a new column starts descending
            // for Level and ascending for every other column.
            Descending = Column == column ? !Descending : column == PlayerListColumn.Level;
            Column = column;
            PlayerPrefsTool.SetInt(preferenceKey, (int)Column * 2 + (Descending ? 1 : 0));
        }

        public int Compare(string name1, string id1, string value1, string name2, string id2, string value2)
        {
            int comparison;
            if (Column == PlayerListColumn.Name)
            {
                comparison = CompareText(name1, name2);
                if (Descending)
                {
                    comparison = -comparison;
                }
            }
            else
            {
                bool isMissing1 = IsMissing(value1);
                bool isMissing2 = IsMissing(value2);
                // Missing values go after present ones in both directions, because this return
                // happens before descending is applied.
                if (isMissing1 != isMissing2)
                {
                    return isMissing1 ? 1 : -1;
                }

                if (isMissing1)
                {
                    comparison = 0;
                }
                else
                {
                    // Level and License compare as numbers when both values parse, so 9 sorts
                    // before 10; compared as text, "10" would come first.
                    if ((Column == PlayerListColumn.Level || Column == PlayerListColumn.License)
                        && long.TryParse(value1, out long numeric1)
                        && long.TryParse(value2, out long numeric2))
                    {
                        comparison = numeric1.CompareTo(numeric2);
                    }
                    else
                    {
                        comparison = CompareText(value1, value2);
                    }
                }

                if (Descending)
                {
                    comparison = -comparison;
                }

                // Ties on value fall back to ascending name order, which Descending does not
                // reverse; a remaining tie is broken by ordinal id comparison.
                if (comparison == 0)
                {
                    comparison = CompareText(name1, name2);
                }
            }

            return comparison == 0 ? string.Compare(id1, id2, StringComparison.Ordinal) : comparison;
        }

        private static bool IsMissing(string value)
        {
            return string.IsNullOrWhiteSpace(value) ||
                   string.Equals(value, "NC", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(value, "NL", StringComparison.OrdinalIgnoreCase);
        }

        private static int CompareText(string left, string right)
        {
            // Uses French culture ordering and ignores case and accents, so "Été" and "ete"
            // compare equal.
            return CultureInfo.GetCultureInfo("fr-FR").CompareInfo.Compare(left, right, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
        }

    }
}
