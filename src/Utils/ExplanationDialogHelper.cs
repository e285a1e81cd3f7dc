/*
 * Supplies the "Ne plus afficher" label and a fixed storage key for each explanation dialog type
 * that can be hidden by the user.
 */
using Tools;

namespace Utils
{
	public static class ExplanationDialogHelper
	{
		public static string Message => "Ne plus afficher";

		/// <summary>
		/// Each dialog type maps to its own key string. Changing a key's text means a saved choice
		/// stored under the old key will no longer be found.
		/// </summary>
		public static string GetKey(ExplanationDialogType dialogType)
		{
			switch (dialogType)
			{
				case ExplanationDialogType.SET_TRAINING_HAND_DIALOG:
					return "set_training_hand_dialog_key";
				case ExplanationDialogType.CANCEL_CURRENT_ROUND_DIALOG:
					return "cancel_current_round_dialog_key";
				case ExplanationDialogType.CHOOSE_TOP_WORD_DIALOG:
					return "choose_top_word_dialog_key";
				case ExplanationDialogType.INSERT_TEMPORARY_WORD_DIALOG:
					return "insert_temporary_word_dialog_key";
				case ExplanationDialogType.CHOOSE_OTHER_TOP_WORD_DIALOG:
					return "choose_other_top_word_dialog_key";
				case ExplanationDialogType.CHOOSE_OTHER_WORD_NOT_TOP_DIALOG:
					return "choose_other_word_not_top_dialog_key";
				case ExplanationDialogType.MANUAL_TIRAGES_DIALOG:
					return "manual_tirages_dialog_key";
				case ExplanationDialogType.INSERT_CONTIGUOUS_LETTERS_DIALOG:
					return "insert_contiguous_letters_dialog_key";
				case ExplanationDialogType.INSERT_TIRAGE_IN_CHECK_WORD_DIALOG:
					return "insert_tirage_in_check_word_dialog_key";
				default:
					// A type without a case triggers the assertion helper and then returns null,
					// so callers receive no key.
					AssertTool.ShouldNotBeCalled();
					return null;
			}
		}
	}
}
