/*
 * Maps pull modes to their stored key strings and English display names, and parses a key back
 * into a mode.
 */
using System;
using Tools;

namespace Board {

    public static class LettersPullModeHelper {

		/// <summary>
		/// A null key and the duplicate key both give DUPLICATE, while every other string,
		/// including the no-rule key, gives NO_RULE.
		/// </summary>
		public static LettersPullMode GetFromKey(string lettersPullModeString) {
			if (lettersPullModeString != null && !GetKey(LettersPullMode.DUPLICATE).Equals(lettersPullModeString)) {
                return LettersPullMode.NO_RULE;
			}

            return LettersPullMode.DUPLICATE;
        }

		private static string GetKey(LettersPullMode gameMode) {
			switch (gameMode) {
				case LettersPullMode.DUPLICATE:
					return "letters_pull_duplicate_mode";
				case LettersPullMode.NO_RULE:
					return "letters_pull_no_rule";
			}
			AssertTool.ShouldNotBeCalled();
			return null;
        }
        
		public static string GetDisplayName(LettersPullMode gameMode) {
			// English
			switch (gameMode) {
				case LettersPullMode.DUPLICATE:
					return "Duplicate";
				case LettersPullMode.NO_RULE:
					return "Normal";
			}
			AssertTool.ShouldNotBeCalled();
			return null;
		}
	}

}
