/*
 * Collects the string keys under which classic-game options, the saved state of a game in
 * progress, chrono and alarm choices, stored game settings and build numbers are written and read.
 * The string value, not the constant name, is what gets stored. Changing a value therefore makes
 * data saved under the old key unreachable.
 */
namespace Utils {
    public static class ClassicKeys {
        /// <summary>
        /// This key's value is upper case, unlike the snake_case values below, and it has to stay
        /// exactly as it is for the same reason.
        /// </summary>
        public const string BUBBLES_EXPLANATION_CLASSIC_OK_KEY = "BUBBLES_EXPLANATION_CLASSIC_OK_KEY";
        public const string CLASSIC_PULLED_LETTERS_NUMBERS_KEY = "classic_pulled_letters_numbers_key";
        public const string CLASSIC_MAX_PLAYED_LETTERS_NUMBERS_KEY = "classic_max_played_letters_numbers_key";
        public const string CLASSIC_SCRABBLE_BONUS_VALUES_KEY = "classic_scrabble_bonus_values_key";
        public const string CLASSIC_IS_JOKER_GAME_KEY = "classic_is_joker_game_key";
        /// <summary>
        /// These custom-game keys are separate from the three above, so custom and standard games
        /// keep their own letter counts and bonus values.
        /// </summary>
        public const string CLASSIC_CUSTOM_GAME_PULLED_LETTERS_NUMBERS_KEY = "classic_custom_game_pulled_letters_numbers_key";
        public const string CLASSIC_CUSTOM_GAME_MAX_PLAYED_LETTERS_NUMBERS_KEY = "classic_custom_game_max_played_letters_numbers_key";
        public const string CLASSIC_CUSTOM_GAME_SCRABBLE_BONUS_VALUES_KEY = "classic_custom_game_scrabble_bonus_values_key";
        public const string CLASSIC_VOC_LEVEL_KEY = "classic_voc_level_key";

        /// <summary>
        /// The values of these STORE_CLASSIC constants differ in wording from the constant names,
        /// and the moves-history key below has no classic prefix at all. The values, not the names,
        /// must stay in sync with data already stored.
        /// </summary>
        public const string STORE_CLASSIC_BOARD_LETTERS_KEY = "store_training_plate_letters_key";
        public const string STORE_CLASSIC_LAST_HISTORY_MOVE_HAND_LETTERS_KEY = "store_training_last_history_move_hand_letters_key";
        public const string STORE_CLASSIC_HAND_LETTERS_KEY = "store_training_hand_letters_key";
        public const string STORE_CLASSIC_MOVES_NUMBER_KEY = "store_training_moves_number_key";
        public const string STORE_CLASSIC_ODS_NUM_KEY = "store_training_ods_num_key";
        public const string STORE_CLASSIC_USER_SCORE_KEY = "store_training_user_score_key";
        public const string STORE_CLASSIC_MOVES_HISTORY_KEY = "store_moves_history_key";

        public const string CLASSIC_ROUND_TIME_KEY = "classic_round_time_key";
        public const string CLASSIC_IS_CHRONO_ENABLED_KEY = "classic_is_chrono_enabled_key";
        public const string CLASSIC_CUSTOM_TIME_PLAYER_TIME_KEY = "classic_custom_time_player_time_key";
        public const string CLASSIC_CUSTOM_TIME_IS_CHRONO_ENABLED_KEY = "classic_custom_time_is_chrono_enabled_key";
        public const string CLASSIC_ALARM_TIME_KEY = "classic_alarm_time_key";
        public const string CLASSIC_IS_FIRST_ALARM_ENABLED_KEY = "classic_is_first_alarm_enabled_key";
        public const string CLASSIC_IS_SECOND_ALARM_ENABLED_KEY = "classic_is_second_alarm_enabled_key";
        public const string CLASSIC_CUSTOM_ALARM_TIME_KEY = "classic_custom_alarm_time_key";
        public const string CLASSIC_CUSTOM_IS_FIRST_ALARM_ENABLED_KEY = "classic_custom_is_first_alarm_enabled_key";
        public const string CLASSIC_CUSTOM_IS_SECOND_ALARM_ENABLED_KEY = "classic_custom_is_second_alarm_enabled_key";
        public const string STORED_CLASSIC_SETTINGS_ADDITIONAL_MINUTE_ENABLED_KEY = "stored_classic_settings_additional_minute_enabled_key";
        public const string STORED_CLASSIC_SETTINGS_ADDITIONAL_MINUTE_PENALTY_POINTS_KEY = "stored_classic_settings_additional_minute_penalty_points_key";
        public const string STORED_CLASSIC_SETTINGS_IS_CONTEST_MANUAL_KEY = "stored_classic_settings_is_contest_manual_key";
        public const string STORED_CLASSIC_SETTINGS_CONTEST_PENALTY_POINTS_KEY = "stored_classic_settings_contest_penalty_points_key";
        public const string STORED_CLASSIC_SETTINGS_CAN_CONSULT_DICTIONARY_KEY = "stored_classic_settings_can_consult_dictionary_key";
        public const string STORED_CLASSIC_SETTINGS_IS_RANKED_KEY = "stored_classic_settings_is_ranked_key";
        public const string STORED_CLASSIC_SETTINGS_INSTANT_PLAY_KEY = "stored_classic_settings_instant_play_key";
        /// <summary>
        /// The DG variants keep dictionary and ranking choices apart from the general stored
        /// settings above.
        /// </summary>
        public const string STORED_CLASSIC_DG_SETTINGS_CAN_CONSULT_DICTIONARY_KEY = "stored_classic_dg_settings_can_consult_dictionary_key";
        public const string STORED_CLASSIC_DG_SETTINGS_IS_RANKED_KEY = "stored_classic_dg_settings_is_ranked_key";
        public const string IS_HAND_RELIQUATE_EXPANDED_KEY = "is_hand_reliquate_expanded_key";
        /// <summary>
        /// Two separate keys let an online build number and a locally stored one be kept side by
        /// side.
        /// </summary>
        public const string CLASSIJEU_ONLINE_BUILD_NUMBER_KEY = "classijeu_online_build_number_key";
        public const string CLASSIJEU_STORED_BUILD_NUMBER_KEY = "classijeu_stored_build_number_key";
        /// <summary>
        /// Declared static readonly rather than const because concatenating an int into a string is
        /// not a constant expression in C#. The resulting key is "classic_ods_num_9_key".
        /// </summary>
        public static readonly string ClassicOdsNumKey = "classic_ods_num_" + 9 + "_key";
    }
}
