using System;

namespace Utils
{
	/// <summary>
	/// Bag counts A to Z add up to 100 tiles, and with the 2 jokers the bag holds 102. The board
	/// has 15 x 15 = 225 squares. Millisecond delays are written as products, e.g. 30 * 60 * 1000 =
	/// 1,800,000, which fits in an int. MIN_WINDOW_WIDTH / MIN_WINDOW_HEIGHT is 1000 / 600, about
	/// 1.67, which is above MIN_WINDOW_RATIO.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// The maximum number of ods words
		/// </summary>
		private const int CurrentMaxOdsNum = 9;
		/// <summary>
		/// The year corresponding to the maximum number of ods words
		/// </summary>
		public const int CURRENT_MAX_ODS_NUM_YEAR = 2024;
		/// <summary>
		/// The previous ODS version
		/// </summary>
		public const int PREVIOUS_ODS_VERSION = 8;
		/// <summary>
		/// The last ODS version
		/// </summary>
		public const int LAST_ODS_VERSION = 9;

		/// <summary>
		/// The default used ODS version according to current date
		/// </summary>
		public static int DefaultUsedOdsVersion
		{
			// The clock is read again on every access, so a session that stays open across New
			// Year can see the value change between two reads.
			get
			{
				// This uses local time, so the switch to the newer version happens at local
				// midnight on 1 January, at different moments in different time zones.
				DateTime date = DateTime.Now;
				date = date.Date;
				// Example: a date in 2023 gives PREVIOUS_ODS_VERSION (8), and any date from 2024
				// on gives LAST_ODS_VERSION (9).
				return date.Year >= CURRENT_MAX_ODS_NUM_YEAR ? LAST_ODS_VERSION : PREVIOUS_ODS_VERSION;
			}
		}

		/// <summary>
		/// The date of the last ODS version delivery
		/// </summary>
		public static DateTime LastOdsVersionAdditionDate => new DateTime(2023, 9, 8);

		/// <summary>
		/// The last ODS version text
		/// </summary>
		public static string LastOdsVersionText => $"ODS {LAST_ODS_VERSION}";

		/// <summary>
		/// Number of tiles pulled at the beginning of the round and after every play, if possible.
		/// </summary>
		public const int DEFAULT_PULLED_LETTERS_NUMBER = 7;
		/// <summary>
		/// Default maximum number of tiles which can be played by the human player in a turn.
		/// </summary>
		public const int DEFAULT_MAX_PLAYED_LETTERS_NUMBER = 7;
		/// <summary>
		/// Minimum number of tiles pulled at the beginning of the round.
		/// </summary>
		public const int MIN_SCRABBLE_LETTERS_NUMBER = 7;
		/// <summary>
		/// Number of points gained for word of 7 letters and more.
		/// </summary>
		public const int DEFAULT_7_LETTERS_BONUS = 50;
		/// <summary>
		/// Board number of tiles per side side.
		/// </summary>
		public const int BOARD_SIDE_TILES_NUMBER = 15;
		/// <summary>
		/// Average ODS contiguous letters number.
		/// </summary>
		public const int CONTIGUOUS_LETTERS_TARGET = 4;
		/// <summary>
		/// Ascii character value used to pull 'A' letters at the beginning of the bag.
		/// </summary>
		public const int A_ASCII_CHAR_LETTER = 65;
		/// <summary>
		/// Ascii character value used to pull 'Z' letters at the end of the bag.
		/// </summary>
		public const int Z_ASCII_CHAR_LETTER = 90;
		/// <summary>
		/// Ascii space.
		/// </summary>
		public const int SPACE_ASCII_CHAR_LETTER = 32;
		/// <summary>
		/// Number of A in the bag.
		/// </summary>
		public const int LETTERS_PULL_A_NUMBER = 9;
		/// <summary>
		/// Number of B in the bag.
		/// </summary>
		public const int LETTERS_PULL_B_NUMBER = 2;
		/// <summary>
		/// Number of C in the bag.
		/// </summary>
		public const int LETTERS_PULL_C_NUMBER = 2;
		/// <summary>
		/// Number of D in the bag.
		/// </summary>
		public const int LETTERS_PULL_D_NUMBER = 3;
		/// <summary>
		/// Number of E in the bag.
		/// </summary>
		public const int LETTERS_PULL_E_NUMBER = 15;
		/// <summary>
		/// Number of F in the bag.
		/// </summary>
		public const int LETTERS_PULL_F_NUMBER = 2;
		/// <summary>
		/// Number of G in the bag.
		/// </summary>
		public const int LETTERS_PULL_G_NUMBER = 2;
		/// <summary>
		/// Number of H in the bag.
		/// </summary>
		public const int LETTERS_PULL_H_NUMBER = 2;
		/// <summary>
		/// Number of I in the bag.
		/// </summary>
		public const int LETTERS_PULL_I_NUMBER = 8;
		/// <summary>
		/// Number of J in the bag.
		/// </summary>
		public const int LETTERS_PULL_J_NUMBER = 1;
		/// <summary>
		/// Number of K in the bag.
		/// </summary>
		public const int LETTERS_PULL_K_NUMBER = 1;
		/// <summary>
		/// Number of L in the bag.
		/// </summary>
		public const int LETTERS_PULL_L_NUMBER = 5;
		/// <summary>
		/// Number of M in the bag.
		/// </summary>
		public const int LETTERS_PULL_M_NUMBER = 3;
		/// <summary>
		/// Number of N in the bag.
		/// </summary>
		public const int LETTERS_PULL_N_NUMBER = 6;
		/// <summary>
		/// Number of O in the bag.
		/// </summary>
		public const int LETTERS_PULL_O_NUMBER = 6;
		/// <summary>
		/// Number of P in the bag.
		/// </summary>
		public const int LETTERS_PULL_P_NUMBER = 2;
		/// <summary>
		/// Number of Q in the bag.
		/// </summary>
		public const int LETTERS_PULL_Q_NUMBER = 1;
		/// <summary>
		/// Number of R in the bag.
		/// </summary>
		public const int LETTERS_PULL_R_NUMBER = 6;
		/// <summary>
		/// Number of S in the bag.
		/// </summary>
		public const int LETTERS_PULL_S_NUMBER = 6;
		/// <summary>
		/// Number of T in the bag.
		/// </summary>
		public const int LETTERS_PULL_T_NUMBER = 6;
		/// <summary>
		/// Number of U in the bag.
		/// </summary>
		public const int LETTERS_PULL_U_NUMBER = 6;
		/// <summary>
		/// Number of V in the bag.
		/// </summary>
		public const int LETTERS_PULL_V_NUMBER = 2;
		/// <summary>
		/// Number of W in the bag.
		/// </summary>
		public const int LETTERS_PULL_W_NUMBER = 1;
		/// <summary>
		/// Number of X in the bag.
		/// </summary>
		public const int LETTERS_PULL_X_NUMBER = 1;
		/// <summary>
		/// Number of Y in the bag.
		/// </summary>
		public const int LETTERS_PULL_Y_NUMBER = 1;
		/// <summary>
		/// Number of Z in the bag.
		/// </summary>
		public const int LETTERS_PULL_Z_NUMBER = 1;
		/// <summary>
		/// Number of jokers in the bag.
		/// </summary>
		public const int LETTERS_PULL_JOKER_NUMBER = 2;
		/// <summary>
		/// RENNETO website url.
		/// </summary>
		public const string RENNETO_WEBSITE = "www.lettersclub.example/";
		public const string RENNETO_EMAIL_ADDRESS = "duplitop@lettersclub.example";
		public const string RENNETO_APPS_EMAIL_ADDRESS = "app@lettersclub.example";
		/// <summary>
		/// This is built by appending to RENNETO_WEBSITE, so that base must keep its trailing
		/// slash.
		/// </summary>
		public const string RENNETO_WEBSITE_SOFTWARES = RENNETO_WEBSITE + "logiciels.php";
		/// <summary>
		/// This is composed from RENNETO_WEBSITE in the same way as the line above, and the query
		/// string selects the page.
		/// </summary>
		public const string REPORT_BUG_URL = RENNETO_WEBSITE + "mafiche.php?page=duplitop.bugs";
		/// <summary>
		/// Unlike the RENNETO_* values, this one is an absolute https address.
		/// </summary>
		public const string POLICY_PRIVACY_URL = "https://docs.google.com/document/d/PRIVACY_POLICY_DOCUMENT_ID/edit?usp=sharing";
		public const string TERMS_OF_USE_URL = "https://www.apple.com/legal/internet-services/itunes/dev/stdeula/";
		/// <summary>
		/// Like RENNETO_WEBSITE, this has no scheme prefix.
		/// </summary>
		public const string HotlineUrl = "hotline.lettersclub.example/tele-assistance.php";
		/// <summary>
		/// Default local server url.
		/// </summary>
		public const string LOCAL_SERVER_URL = "https://203.0.113.10:38443/";
		/// <summary>
		/// Duration of semi-modal messages displayed at the bottom of the screen.
		/// </summary>
		public const float TOAST_DISPLAY_TIME_SEC = 2.5f;
		/// <summary>
		/// Duration of semi-modal warning messages displayed at the bottom of the screen.
		/// </summary>
		public const float TOAST_DISPLAY_LONG_TIME_SEC = 5f;
		/// <summary>
		/// Duration of overlay messages displayed in the center of the screen.
		/// </summary>
		public const int OVERLAY_MESSAGE_DISPLAY_TIME_SEC = 4;
		/// <summary>
		/// Min. number of letters pulled by players in a game round.
		/// </summary>
		public const int MIN_PULLED_LETTERS_NUMBER = 7;
		/// <summary>
		/// Min. number of letters playable by a player during a turn in a game round.
		/// </summary>
		public const int MIN_PLAYED_LETTERS_NUMBER = 7;
		/// <summary>
		/// Max. number of letters pulled by players in a game round.
		/// </summary>
		public const int MAX_PULLED_LETTERS_NUMBER = 10;
		/// <summary>
		/// Max. number of letters playable by a player during a turn in a game round.
		/// </summary>
		public const int MAX_PLAYED_LETTERS_NUMBER = 10;
		/// <summary>
		/// Default number of letters pulled by players in a custom game round.
		/// </summary>
		public const int DEFAULT_CUSTOM_GAME_SETTINGS_PULLED_LETTERS_NUMBER = 9;
		/// <summary>
		/// Default number of letters playable by a player during a turn in a custom game round.
		/// </summary>
		public const int DEFAULT_CUSTOM_GAME_SETTINGS_MAX_PLAYED_LETTERS_NUMBER = 7;
		/// <summary>
		/// Duration of inactivity which causes a session deconnection.
		/// </summary>
		public const int DISCONNECT_FOR_INACTIVITY_HOURS = 2;
		/// <summary>
		/// Default number of free games for a non authenticated user.
		/// </summary>
		public const int FREE_GAMES_TOTAL_NUMBER = 10;
		/// <summary>
		/// Duration between client update request to server.
		/// </summary>
		public const int SERVER_UPDATE_DELAY_TIME_MS = 30 * 60 * 1000;
		/// <summary>
		/// Duration between client update request to server.
		/// </summary>
		public const int SERVER_UPDATE_LAST_ADVISE_TIME_MS = 5 * 60 * 1000;
		/// <summary>
		/// Identifier used when the local player don't have any username.
		/// </summary>
		public const string UNIDENTIFIED_LOCAL_PLAYER_ID = "local_player";
		/// <summary>
		/// Minimum window width.
		/// </summary>
		public const int MIN_WINDOW_WIDTH = 1000;
		/// <summary>
		/// Minimum window height.
		/// </summary>
		public const int MIN_WINDOW_HEIGHT = 600;
		/// <summary>
		/// Minimum window ratio.
		/// </summary>
		public const float MIN_WINDOW_RATIO = 1.4f;
		/// <summary>
		/// Used to display floats with two decimal places.
		/// </summary>
		public const string FloatFormat = "F2";
	}
}
