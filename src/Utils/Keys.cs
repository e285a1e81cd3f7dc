/*
 * Gathers the string keys the program uses into one static class of public const strings. They
 * cover display and entry options, per-mode game settings for free training, topping and battle,
 * and saved in-progress game state. They also cover account and connection data, bubble and
 * explanation keys, and notification field names. Code that references a constant instead of the
 * literal gets one spelling per key, and there are no methods, mutable fields or call order. Only
 * the string value matters to any lookup, and several values do not follow their constant names.
 */
namespace Utils
{
    /// <summary>
    /// Because every member is const, C# copies each string into the code that uses it at compile
    /// time. Editing a value here reaches another assembly only once that assembly is rebuilt,
    /// while renaming a constant changes no string at all.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// The string carries a prefix the neighbouring keys lack; lookups compare the whole
        /// literal, so it must stay exactly as written.
        /// </summary>
        public const string STORED_ACTIVATION_KEY = "talrelia_stored_activation_key";
        /// <summary>
        /// The string does not follow the constant name and differs from the key above only by that
        /// prefix. Keep the two distinct, since two constants with one value would address the same
        /// entry.
        /// </summary>
        public const string STORED_MOBILE_JWT_KEY = "stored_mobile_activation_key";
        /// <summary>
        /// Here the string does track the constant name, unlike the key above it.
        /// </summary>
        public const string STORED_MOBILE_NOT_LICENCIE_JWT_KEY = "stored_mobile_not_licencie_jwt_key";
        /// <summary>
        /// From here through the display keys below, each string is the constant name in lower
        /// case, except where a comment says otherwise.
        /// </summary>
        public const string KEEP_SCREEN_ON_KEY = "keep_screen_on_key";
        public const string ENABLE_ALERT_SOUND_KEY = "enable_alert_sound_key";
        public const string ENABLE_ALERT_VIBRATE_KEY = "enable_alert_vibrate_key";

        public const string SHOULD_DISPLAY_ALPHANUMERIC_KEY = "should_display_alphanumeric_key";
        public const string ENABLE_LETTERS_ALPHABETIC_SORTING_KEY = "enable_letters_alphabetic_sorting_key";
        public const string DISPLAY_CASES_BONUSES_KEY = "display_cases_bonuses_key";
        public const string DISPLAY_JOKER_QUESTION_MARK_KEY = "display_joker_question_mark_key";
        /// <summary>
        /// The string drops the WPF part of the constant name, so searching for the name's
        /// lower-case form will not find it.
        /// </summary>
        public const string ENABLE_WPF_SIMPLIFIED_ENTRY_KEY = "enable_simplified_entry_key";
        public const string RIGHT_CLICK_FOR_VERTICAL_ENTRY_KEY = "right_click_for_vertical_entry_key";
        public const string DISPLAY_SCORE_ON_BOARD_KEY = "display_score_on_board_key";
        public const string LETTERS_ABOVE_BOARD_KEY = "letters_above_board_key";

        public const string ALWAYS_DISPLAY_RELIQUATE_KEY = "always_display_reliquate_key";
        public const string INCREASE_HAND_LETTERS_SIZE_KEY = "increase_hand_letters_size_key";
        public const string SMOOTH_COLORS_KEY = "smooth_colors_key";
        /// <summary>
        /// The string adds words the constant name lacks; match on the literal, not on the name.
        /// </summary>
        public const string FULL_SCREEN_KEY = "display_in_full_screen_key";

        /// <summary>
        /// This string has no _key suffix, and neither do the first-launch date, the window
        /// geometry keys and the two auto-connect keys further down, so the suffix is not a pattern
        /// to rely on.
        /// </summary>
        public const string LAUNCHES_NUMBER_KEY = "launches_number";
        public const string CURRENT_TOURNAMENT_SESSION_INTERNAL_ID_KEY = "current_tournament_session_internal_id_key";
        /// <summary>
        /// From here settings come in per-mode families: free training and topping for ordinary
        /// games, with battle added for custom games and alarms. A new setting therefore usually
        /// needs one constant per mode, each with its own string.
        /// </summary>
        public const string NEW_FREE_TRAINING_GAME_RESULTS_LIST_KEY = "new_free_training_game_results_list_key";
        public const string NEW_TOPPING_GAME_RESULTS_LIST_KEY = "new_topping_game_results_list_key";
        public const string FREE_TRAINING_PULLED_LETTERS_NUMBERS_KEY = "free_training_pulled_letters_numbers_key";
        public const string TOPPING_PULLED_LETTERS_NUMBERS_KEY = "topping_pulled_letters_numbers_key";
        
        public const string FREE_TRAINING_MAX_PLAYED_LETTERS_NUMBERS_KEY = "free_training_max_played_letters_numbers_key";
        public const string TOPPING_MAX_PLAYED_LETTERS_NUMBERS_KEY = "topping_max_played_letters_numbers_key";
        public const string FREE_TRAINING_SCRABBLE_BONUS_VALUES_KEY = "free_training_scrabble_bonus_values_key";
        public const string TOPPING_SCRABBLE_BONUS_VALUES_KEY = "topping_scrabble_bonus_values_key";
        public const string FREE_TRAINING_IS_JOKER_GAME_KEY = "free_training_is_joker_game_key";
        public const string TOPPING_IS_JOKER_GAME_KEY = "topping_is_joker_game_key";
        
        /// <summary>
        /// Custom-game keys form triples with a battle member, while the ordinary keys above have
        /// only two members, so code looping over modes cannot assume every mode has every key.
        /// </summary>
        public const string FREE_TRAINING_CUSTOM_GAME_PULLED_LETTERS_NUMBERS_KEY = "free_training_custom_game_pulled_letters_numbers_key";
        public const string TOPPING_CUSTOM_GAME_PULLED_LETTERS_NUMBERS_KEY = "topping_custom_game_pulled_letters_numbers_key";
        public const string BATTLE_CUSTOM_GAME_PULLED_LETTERS_NUMBERS_KEY = "battle_custom_game_pulled_letters_numbers_key";
        public const string FREE_TRAINING_CUSTOM_GAME_MAX_PLAYED_LETTERS_NUMBERS_KEY = "free_training_custom_game_max_played_letters_numbers_key";
        public const string TOPPING_CUSTOM_GAME_MAX_PLAYED_LETTERS_NUMBERS_KEY = "topping_custom_game_max_played_letters_numbers_key";
        public const string BATTLE_CUSTOM_GAME_MAX_PLAYED_LETTERS_NUMBERS_KEY = "battle_custom_game_max_played_letters_numbers_key";
        public const string FREE_TRAINING_CUSTOM_GAME_SCRABBLE_BONUS_VALUES_KEY = "free_training_custom_game_scrabble_bonus_values_key";
        public const string TOPPING_CUSTOM_GAME_SCRABBLE_BONUS_VALUES_KEY = "topping_custom_game_scrabble_bonus_values_key";
        public const string BATTLE_CUSTOM_GAME_SCRABBLE_BONUS_VALUES_KEY = "battle_custom_game_scrabble_bonus_values_key";
        
        /// <summary>
        /// Obsolete is given no error flag, so any remaining use compiles with a warning only and
        /// still receives the same string.
        /// </summary>
        [System.Obsolete("FREE_TRAINING_TIME_MODE_KEY is deprecated, use TimeSettings instead.")]
        public const string FREE_TRAINING_TIME_MODE_KEY = "free_training_time_mode_key";
        /// <summary>
        /// Deleting this key or the one above would turn those warnings into build errors at each
        /// remaining reference.
        /// </summary>
        [System.Obsolete("TOPPING_TIME_MODE_KEY is deprecated, use TimeSettings instead.")]
        public const string TOPPING_TIME_MODE_KEY = "topping_time_mode_key";
        
        /// <summary>
        /// Round-time and chrono-enabled keys exist only for free training and topping here; their
        /// custom-game counterparts below add battle.
        /// </summary>
        public const string FREE_TRAINING_ROUND_TIME_KEY = "free_training_round_time_key";
        public const string TOPPING_ROUND_TIME_KEY = "topping_round_time_key";
        
        public const string FREE_TRAINING_IS_CHRONO_ENABLED_KEY = "free_training_is_chrono_enabled_key";
        public const string TOPPING_IS_CHRONO_ENABLED_KEY = "topping_is_chrono_enabled_key";

        public const string FREE_TRAINING_CUSTOM_GAME_ROUND_TIME_KEY = "free_training_custom_game_round_time_key";
        public const string TOPPING_CUSTOM_GAME_ROUND_TIME_KEY = "topping_custom_game_round_time_key";
        public const string BATTLE_CUSTOM_GAME_ROUND_TIME_KEY = "battle_custom_game_round_time_key";
        public const string FREE_TRAINING_CUSTOM_GAME_IS_CHRONO_ENABLED_KEY = "free_training_custom_game_is_chrono_enabled_key";
        public const string TOPPING_CUSTOM_GAME_IS_CHRONO_ENABLED_KEY = "topping_custom_game_is_chrono_enabled_key";
        public const string BATTLE_CUSTOM_GAME_IS_CHRONO_ENABLED_KEY = "battle_custom_game_is_chrono_enabled_key";

        /// <summary>
        /// Alarm keys include battle even outside custom games, with one time key and two enable
        /// flags per mode.
        /// </summary>
        public const string FREE_TRAINING_ALARM_TIME_KEY = "free_training_alarm_time_key";
        public const string TOPPING_ALARM_TIME_KEY = "topping_alarm_time_key";
        public const string BATTLE_ALARM_TIME_KEY = "battle_alarm_time_key";
        public const string FREE_TRAINING_IS_FIRST_ALARM_ENABLED_KEY = "free_training_is_first_alarm_enabled_key";
        public const string TOPPING_IS_FIRST_ALARM_ENABLED_KEY = "topping_is_first_alarm_enabled_key";
        public const string BATTLE_IS_FIRST_ALARM_ENABLED_KEY = "battle_is_first_alarm_enabled_key";
        public const string FREE_TRAINING_IS_SECOND_ALARM_ENABLED_KEY = "free_training_is_second_alarm_enabled_key";
        public const string TOPPING_IS_SECOND_ALARM_ENABLED_KEY = "topping_is_second_alarm_enabled_key";
        public const string BATTLE_IS_SECOND_ALARM_ENABLED_KEY = "battle_is_second_alarm_enabled_key";
        
        /// <summary>
        /// Custom alarm strings say custom without the game part used by the custom-game keys
        /// above, so one template cannot derive the strings of both groups.
        /// </summary>
        public const string FREE_TRAINING_CUSTOM_ALARM_TIME_KEY = "free_training_custom_alarm_time_key";
        public const string TOPPING_CUSTOM_ALARM_TIME_KEY = "topping_custom_alarm_time_key";
        public const string BATTLE_CUSTOM_ALARM_TIME_KEY = "battle_custom_alarm_time_key";
        public const string FREE_TRAINING_CUSTOM_IS_FIRST_ALARM_ENABLED_KEY = "free_training_custom_is_first_alarm_enabled_key";
        public const string TOPPING_CUSTOM_IS_FIRST_ALARM_ENABLED_KEY = "topping_custom_is_first_alarm_enabled_key";
        public const string BATTLE_CUSTOM_IS_FIRST_ALARM_ENABLED_KEY = "battle_custom_is_first_alarm_enabled_key";
        public const string FREE_TRAINING_CUSTOM_IS_SECOND_ALARM_ENABLED_KEY = "free_training_custom_is_second_alarm_enabled_key";
        public const string TOPPING_CUSTOM_IS_SECOND_ALARM_ENABLED_KEY = "topping_custom_is_second_alarm_enabled_key";
        public const string BATTLE_CUSTOM_IS_SECOND_ALARM_ENABLED_KEY = "battle_custom_is_second_alarm_enabled_key";
        
        /// <summary>
        /// Both number keys carry in their string a numeral the constant name does not show;
        /// matching is on the full string, numeral included.
        /// </summary>
        public const string TOPPING_ODS_NUM_KEY = "topping_ods_num_9_key";
        public const string FREE_TRAINING_ODS_NUM_KEY = "free_training_ods_num_9_key";

        /// <summary>
        /// Level keys exist for topping and free training only; none is declared for battle or
        /// custom games.
        /// </summary>
        public const string TOPPING_VOC_LEVEL_KEY = "topping_voc_level_key";
        public const string FREE_TRAINING_VOC_LEVEL_KEY = "free_training_voc_level_key";
        
        /// <summary>
        /// Topping-only keys with no free-training counterpart.
        /// </summary>
        public const string TOPPING_MODE_KEY = "topping_mode_key";
        public const string TOPPING_TOP_NOT_FOUND_PENALTY_SEC_KEY = "topping_top_not_found_penalty_sec_key";
        
        public const string FIRST_DATE_LAUNCH_KEY = "first_date_launch";
        
        /// <summary>
        /// The online and stored version keys are separate strings, so the two values never share
        /// one key.
        /// </summary>
        public const string TALRELIA_ONLINE_VERSION_KEY = "talrelia_online_version_key";
        public const string TALRELIA_STORED_VERSION_KEY = "talrelia_stored_version_key";
        public const string LICENCIES_FILE_LOCAL_VERSION_KEY = "licencies_file_local_version_key";
        
        /// <summary>
        /// Saved-game state comes in three largely parallel families: training, topping and battle.
        /// The training and topping board strings say plate where the name says board, so the three
        /// cannot be generated from one template.
        /// </summary>
        public const string STORE_TRAINING_BOARD_LETTERS_KEY = "store_training_plate_letters_key";
        public const string STORE_TRAINING_LAST_HISTORY_MOVE_HAND_LETTERS_KEY = "store_training_last_history_move_hand_letters_key";
        public const string STORE_TRAINING_LAST_HISTORY_MOVE_WORDS_LIST_KEY = "store_training_last_history_move_words_list_key";
        public const string STORE_TRAINING_LAST_HISTORY_MOVE_CHOSEN_WORD_INDEX_KEY = "store_training_last_history_move_chosen_word_index_key";
        public const string STORE_TRAINING_HAND_LETTERS_KEY = "store_training_hand_letters_key";
        public const string STORE_TRAINING_MAX_SCORE_KEY = "store_training_max_score_key";
        public const string STORE_TRAINING_MOVES_NUMBER_KEY = "store_training_moves_number_key";
        public const string STORE_TRAINING_ODS_NUM_KEY = "store_training_ods_num_key";
        public const string STORE_TRAINING_USER_SCORE_KEY = "store_training_user_score_key";
        public const string STORE_TRAINING_USER_WORD_INDEX_KEY = "store_training_user_word_index_key";
        /// <summary>
        /// This string lacks the training part that every other key of the family has; leave it as
        /// is, since the literal is the key.
        /// </summary>
        public const string STORE_TRAINING_MOVES_HISTORY_KEY = "store_moves_history_key";
        /// <summary>
        /// Each family pairs a replay file-path key with an is-path-relative key.
        /// </summary>
        public const string STORE_TRAINING_GAME_REPLAY_FILEPATH_KEY = "store_training_game_replay_filepath_key";
        public const string STORE_TRAINING_GAME_REPLAY_IS_PATH_RELATIVE_KEY = "store_training_game_replay_is_path_relative_key";
        
        public const string STORE_TOPPING_BOARD_LETTERS_KEY = "store_topping_plate_letters_key";
        public const string STORE_TOPPING_LAST_HISTORY_MOVE_HAND_LETTERS_KEY = "store_topping_last_history_move_hand_letters_key";
        public const string STORE_TOPPING_LAST_HISTORY_MOVE_WORDS_LIST_KEY = "store_topping_last_history_move_words_list_key";
        public const string STORE_TOPPING_LAST_HISTORY_MOVE_CHOSEN_WORD_INDEX_KEY = "store_topping_last_history_move_chosen_word_index_key";
        public const string STORE_TOPPING_HAND_LETTERS_KEY = "store_topping_hand_letters_key";
        public const string STORE_TOPPING_MAX_SCORE_KEY = "store_topping_max_score_key";
        public const string STORE_TOPPING_MOVES_NUMBER_KEY = "store_topping_moves_number_key";
        public const string STORE_TOPPING_ODS_NUM_KEY = "store_topping_ods_num_key";
        public const string STORE_TOPPING_USER_SCORE_KEY = "store_topping_user_score_key";
        /// <summary>
        /// Topping and battle have this extra score member and training does not. Topping's string
        /// says average where its name says topping, while battle's string follows its name.
        /// </summary>
        public const string STORE_TOPPING_USER_TOPPING_SCORE_KEY = "store_topping_user_average_score_key";
        public const string STORE_TOPPING_USER_WORD_INDEX_KEY = "store_topping_user_word_index_key";
        public const string STORE_TOPPING_MOVES_HISTORY_KEY = "store_topping_moves_history_key";
        public const string STORE_TOPPING_GAME_REPLAY_FILEPATH_KEY = "store_topping_game_replay_filepath_key";
        public const string STORE_TOPPING_GAME_REPLAY_IS_PATH_RELATIVE_KEY = "store_topping_game_replay_is_path_relative_key";
        
        /// <summary>
        /// The string ends with a doubled key suffix; keep it exactly, since only the literal is
        /// compared.
        /// </summary>
        public const string STORE_BATTLE_BOARD_LETTERS_KEY = "store_battle_board_letters_key_key";
        public const string STORE_BATTLE_LAST_HISTORY_MOVE_HAND_LETTERS_KEY = "store_battle_last_history_move_hand_letters_key";
        public const string STORE_BATTLE_LAST_HISTORY_MOVE_WORDS_LIST_KEY = "store_battle_last_history_move_words_list_key";
        public const string STORE_BATTLE_LAST_HISTORY_MOVE_CHOSEN_WORD_INDEX_KEY = "store_battle_last_history_move_chosen_word_index_key";
        public const string STORE_BATTLE_HAND_LETTERS_KEY = "store_battle_hand_letters_key";
        public const string STORE_BATTLE_MAX_SCORE_KEY = "store_battle_max_score_key";
        public const string STORE_BATTLE_MOVES_NUMBER_KEY = "store_battle_moves_number_key";
        public const string STORE_BATTLE_ODS_NUM_KEY = "store_battle_ods_num_key";
        public const string STORE_BATTLE_USER_SCORE_KEY = "store_battle_user_score_key";
        public const string STORE_BATTLE_USER_TOPPING_SCORE_KEY = "store_battle_user_topping_score_key";
        public const string STORE_BATTLE_USER_WORD_INDEX_KEY = "store_battle_user_word_index_key";
        public const string STORE_BATTLE_MOVES_HISTORY_KEY = "store_battle_moves_history_key";
        public const string STORE_BATTLE_GAME_REPLAY_FILEPATH_KEY = "store_battle_game_replay_filepath_key";
        public const string STORE_BATTLE_GAME_REPLAY_IS_PATH_RELATIVE_KEY = "store_battle_game_replay_is_path_relative_key";

        /// <summary>
        /// Room and battle settings have a single key each, not a per-mode family.
        /// </summary>
        public const string STORED_IS_ROOM_PUBLIC_KEY = "stored_is_room_public_key";
        public const string STORED_PLAY_IN_TEAM_KEY = "stored_play_in_team_key";
        /// <summary>
        /// Long constants wrap onto the next line; the break sits outside the literal and does not
        /// alter the value.
        /// </summary>
        public const string STORED_BATTLE_SETTINGS_AUTHORIZED_INVALID_WORDS_NUMBER_KEY =
            "stored_battle_settings_authorized_invalid_words_number_key";
        public const string STORED_BATTLE_SETTINGS_INVALID_WORD_SEC_PENALTY_AMOUNT_KEY =
            "stored_battle_settings_invalid_word_sec_penalty_amount_key";
        public const string STORED_BATTLE_SETTINGS_POINTS_AMOUNT_RULE_KEY =
            "stored_battle_settings_points_amount_rule_key";
        public const string STORED_BATTLE_SETTINGS_POINT_ATTRIBUTION_RULE_KEY =
            "stored_battle_settings_point_attribution_rule_key";
        /// <summary>
        /// The string names topping while the constant name does not; go by the string.
        /// </summary>
        public const string IS_REPLAY_WORDS_LIST_VISIBLE = "is_topping_replay_words_list_visible";

        public const string PLAYER_LICENSE_NUMBER_KEY = "player_license_number_key";

        public const string SELECT_LETTERS_AT_EACH_ROUND_KEY = "select_letters_at_each_round_key";

        /// <summary>
        /// From here on several strings are the constant name verbatim in upper case, so renaming
        /// such a constant leaves its string, and so its key, unchanged.
        /// </summary>
        public const string GAME_WITH_CONSEQUENT_SCORE_NUMBER_KEY = "GAME_WITH_CONSEQUENT_SCORE_NUMBER_KEY";
        public const string LEVEL_UP_VOLUME_DISPLAY_NUMBER_KEY = "LEVEL_UP_VOLUME_DISPLAY_NUMBER_KEY";
        
        public const string CAN_CONDENSE_REPLAY_GAME_TEXT_KEY = "CAN_CONDENSE_REPLAY_GAME_TEXT_KEY";
        
        public const string LAST_UPDATE_TIME_CHECKED_KEY = "LAST_UPDATE_TIME_CHECKED_KEY";
        public const string NEW_AVAILABLE_VERSION_KEY = "NEW_AVAILABLE_VERSION_KEY";

        public const string RIGHT_PANEL_USER_WIDTH_KEY = "right_panel_user_width_key";

        /// <summary>
        /// There is one key per bubble or explanation, each with a string equal to its name, so a
        /// new one needs a name distinct from every key in the class.
        /// </summary>
        public const string ALERTS_BUBBLE_OK_KEY = "ALERTS_BUBBLE_OK_KEY";
        public const string INSERT_WORD_OK_KEY = "INSERT_WORD_OK_KEY";
        public const string BACKSPACE_BUBBLE_OK_KEY = "BACKSPACE_BUBBLE_OK_KEY";
        public const string TAKE_BACK_WORD_BUBBLE_OK_KEY = "TAKE_BACK_WORD_BUBBLE_OK_KEY";
        public const string VALIDATE_WORD_BUBBLE_OK_KEY = "VALIDATE_WORD_BUBBLE_OK_KEY";
        public const string CHECK_WORD_OK_KEY = "CHECK_WORD_OK_KEY";
        public const string MENU_OK_KEY = "MENU_OK_KEY";
        public const string BUBBLES_EXPLANATION_FREE_TRAINING_OK_KEY = "BUBBLES_EXPLANATION_FREE_TRAINING_OK_KEY";
        public const string BEST_WORDS_LIST_OK_KEY = "BEST_WORDS_LIST_OK_KEY";
        public const string BEST_WORDS_LIST_EXPANDED_OK_KEY = "BEST_WORDS_LIST_EXPANDED_OK_KEY";
        public const string GO_TO_NEXT_ROUND_OK_KEY = "GO_TO_NEXT_ROUND_OK_KEY";
        public const string SAVE_WORD_OK_KEY = "SAVE_WORD_OK_KEY";
        public const string SAVED_WORD_OK_KEY = "SAVED_WORD_OK_KEY";
        public const string BUBBLES_EXPLANATION_CLASSIC_TOPPING_OK_KEY = "BUBBLES_EXPLANATION_CLASSIC_TOPPING_OK_KEY";
        public const string BUBBLES_EXPLANATION_TALRELIA_TOPPING_OK_KEY = "BUBBLES_EXPLANATION_TALRELIA_TOPPING_OK_KEY";
        public const string INVALID_WORD_VALIDATED_BUBBLE_OK_KEY = "INVALID_WORD_VALIDATED_BUBBLE_OK_KEY";
        public const string VALID_WORD_VALIDATED_BUBBLE_OK_KEY = "VALID_WORD_VALIDATED_BUBBLE_OK_KEY";
        public const string TOPPING_ROUND_ENDED_BUBBLE_OK_KEY = "TOPPING_ROUND_ENDED_BUBBLE_OK_KEY";
        public const string GAME_ENDED_BUBBLE_OK_KEY = "GAME_ENDED_BUBBLE_OK_KEY";
        public const string REPLAY_HIDE_LIST_BUBBLE_OK_KEY = "REPLAY_HIDE_LIST_BUBBLE_OK_KEY";
        public const string DISPLAY_CLUES_LIST_BUBBLE_OK_KEY = "DISPLAY_CLUES_LIST_BUBBLE_OK_KEY";
        public const string CLUES_BUBBLE_OK_KEY = "CLUES_BUBBLE_OK_KEY";
        public const string TOPPING_TALRELIA_EXPLANATION_BUBBLE_OK_KEY = "TOPPING_TALRELIA_EXPLANATION_BUBBLE_OK_KEY";
        
        /// <summary>
        /// The string says unsubscribed where the constant name says free; match on the string.
        /// </summary>
        public const string IS_FREE_PLAYER_KEY = "is_unsubscribed_player_key";
        public const string FREE_GAME_TO_PLAY_NUM_KEY = "free_game_to_play_num_key";
        /// <summary>
        /// Its string adds a dialog part the constant name lacks.
        /// </summary>
        public const string FREE_GAMES_EXPLANATION_KEY = "free_games_explanation_dialog_key";

        /// <summary>
        /// As with the number keys above, the string holds a numeral absent from the constant name.
        /// </summary>
        public const string E_SCRABBLE_CHAMPIONSHIP_NEWS_KEY = "e_scrabble_championship_1_news_key";
        
        /// <summary>
        /// Window size and position use four separate keys, all without the _key suffix.
        /// </summary>
        public const string CUSTOM_WINDOW_WIDTH_KEY = "custom_window_width";
        public const string CUSTOM_WINDOW_HEIGHT_KEY = "custom_window_height";
        public const string CUSTOM_WINDOW_LEFT_KEY = "custom_window_left";
        public const string CUSTOM_WINDOW_TOP_KEY = "custom_window_top";

        /// <summary>
        /// Two credential sets follow: a player id and password, and a licencie or not-licencie
        /// account id and password with name keys. Their strings differ, so neither set's values
        /// share a key with the other.
        /// </summary>
        public const string PASSWORD_STORING_ENABLED_KEY = "password_storing_enabled_key";
        public const string STORED_PLAYER_ID_KEY = "stored_player_id_key";
        public const string STORED_PLAYER_PASSWORD_KEY = "stored_player_password_key";
        public const string STORED_LICENCIE_OR_NOT_LICENCIE_ACCOUNT_ID_KEY = "stored_licencie_or_not_licencie_account_id_key";
        /// <summary>
        /// The constant name says LICENCIED while the string says licencie; the string is what is
        /// matched.
        /// </summary>
        public const string STORED_LICENCIED_OR_NOT_LICENCIE_PASSWORD_KEY = "stored_licencie_or_not_licencie_password_key";
        public const string STORED_NOT_LICENCIE_FIRST_NAME_KEY = "stored_not_licencie_first_name_key";
        public const string STORED_NOT_LICENCIE_LAST_NAME_KEY = "stored_not_licencie_last_name_key";
        public const string REMEMBER_LICENCIE_OR_NOT_LICENCIE_ACCOUNT_KEY = "remember_licencie_or_not_licencie_account_key";
        public const string IS_NOT_LICENCIE_ACCOUNT_KEY = "is_not_licencie_account_key";
        public const string IS_CHAT_EXPANDED_KEY = "is_chat_expanded_key";
        public const string IS_SERVER_LOG_ENABLED_KEY = "is_server_log_enabled_key";
        public const string IS_WHITELIST_ENABLED_KEY = "is_whitelist_enabled_key";
        public const string IS_RANKED_MATCH_ENABLED_KEY = "is_ranked_match_enabled_key";
        public const string IS_ANY_MATCH_ENABLED_KEY = "is_any_match_enabled_key";
        public const string IS_RENNETO_SERVER_IN_MAINTENANCE_KEY = "is_renneto_server_in_maintenance_key";
        public const string IS_SERVER_CHECK_ENABLED_KEY = "is_server_check_enabled_key";
        public const string MATCH_TCHAT_READ_KEY = "match_tchat_read_key";
        public const string LAST_LICENCIES_DB_CHECK_DATE_KEY = "last_licencies_db_check_date_key";
        public const string ONLINE_MODE_LAST_CONNECTED_PLAYER_ID_KEY = "online_mode_last_connected_player_id_key";
        /// <summary>
        /// The string lacks the unique part of the constant name.
        /// </summary>
        public const string UNIQUE_DEVICE_ID_KEY = "device_id_key";
        public const string REMEMBER_ME_ACCOUNT_ENABLED_KEY = "remember_me_account_enabled_key";
        public const string AUTO_CONNECT_TO_SERVER_KEY = "auto_connect_to_server";
        public const string DESKTOP_AUTO_CONNECT_NOTICE_SHOWN_KEY = "desktop_auto_connect_notice_shown";

        /// <summary>
        /// Notification data keys are short camelCase words, unlike the snake-case keys above, so
        /// the constant names give no guide to their strings.
        /// </summary>
        public const string NOTIFICATION_TYPE_DATA_KEY = "type";
        public const string NOTIFICATION_OPPONENT_NAME_DATA_KEY = "opponentName";
        public const string NOTIFICATION_SETTINGS_DATA_KEY = "settings";
        public const string NOTIFICATION_GAME_RESULT_DATA_KEY = "result";
        public const string NOTIFICATION_FORFEIT_DATA_KEY = "forfeit";
        public const string NOTIFICATION_MATCH_ID_DATA_KEY = "matchId";

    }
}
