#define CLASSIC_CLIENT
using System.Collections.Generic;

public static class ClassicOptions
{
    #region Enums

    public enum ForceMobileViewType
    {
        Default,
        Phone,
        Tablet
    }

    /// <summary>
    /// WARNING: IMPORTANT FOR PUSH ADRESS RECOVERY AT START OF MOBILE,
    /// THE FIRST PRODUCTION PORT SHOULD ALWAYS BE THE FIRST IN THIS LIST
    /// </summary>
    public enum Port
    {
        Production1,
        Production2,
        Test1,
        Test2,
    }
    #endregion

    /// <summary>
    /// When not <c>known</c> at compile time, referenced at runtime through <c>Options.IsDebug()</c>
    /// </summary>
    public const bool IsDebug =
#if FORCE_DEBUG
        true;
#else
        false;
#endif

    public const Utils.ClassicEntityType CLASSIC_TYPE =
#if CLASSIC_CLIENT
        Utils.ClassicEntityType.CLIENT;
#elif CLASSIC_SERVER
        Utils.ClassicEntityType.SERVER;
#else
        Utils.ClassicEntityType.SPEC;
#endif

    public const Port PORT =
#if SERVER_PRODUCTION || FORCE_SERVER_PRODUCTION
        Port.Production2;
#elif PRODUCTION || FORCE_PRODUCTION
        Port.Production1;
#else
        Port.Production1;
#endif
    public const Port TEST_PORT = Port.Test1;

    /// <summary>
    ///  Exceptional cases should use @BETA in the player id instead.
    /// </summary>
    public const bool ENABLE_SERVER_BACKUP = true;
    /// <summary>
    ///  Exceptional cases should use @BETA in the player id instead.
    /// </summary>
    public const bool ENABLE_SERVER_GAME_RETRIEVING = true;
    public const bool SERVER_AVAILABILITY_CHECKER = 
#if SERVER_CHECKER
        true;
#else
        false;
#endif
    public const string SERVER_CHECKER_PLAYER_ID = "1000001";
    
    /// <summary>
    /// Must only be disabled during desktop serverside development.
    /// </summary>
    public const bool CHECK_PROTECTION = true;
    public const bool DEBUG_PULL_LETTERS_LESS_LETTERS = 
#if FORCE_DEBUG
        true;
#else
        false;
#endif
    public const bool ALLOW_MULTIPLE_DESKTOP_INSTANCES =
#if BETA || FORCE_ALLOW_MULTIPLE_DESKTOP_INSTANCES
        true;
#else
        false;
#endif
    public const string SERVER_CHECKER_WINDOWS_PRODUCT_NAME = "ClassiJeu Server Checker";

    ///<summary>Should always be <see cref="Options.SERVER_ALLOWS_SPEC"/></summary>
    public const bool DEBUG =
#if FORCE_DEBUG
        true;
#else
        false;
#endif

    public const bool ENABLE_PERFORMANCE_LOGS = false;
    public const bool ENABLE_VERBOSE_LOCK_LOGS = false;
    public const bool ENABLE_SERVER_PLAYER_NETWORK_LOGS = 
#if SERVER_CHECKER
        true;
#else
        false;
#endif
    public const bool DISPLAY_DEFINITIONS = true;

    /// <summary>
    /// When <c>true</c>, the protection is always embedded. Otherwise, depends on the constraint.
    /// </summary>
    /// <remarks><value>false</value> is an exception for desktop standalone development builds</remarks>
    public static readonly bool IS_PROTECTION_EMBEDDED = !Tools.PlatformTool.IsDesktop || FORCE_EMBEDDED_PROTECTION;

    const bool FORCE_EMBEDDED_PROTECTION =
#if DEBUG
        false;
#else
        true;
#endif
    public const bool ONLY_TOURNAMENT_VERSION =
#if TOURNAMENT_ONLY
        true;
#else
        false;
#endif
    public const bool IS_TOURNAMENT_ON_EXTERNAL_DEVICES = false;
    public const bool DISCONNECT_FOR_INACTIVITY = false;
    public static readonly IEnumerable<string> CanJoinPrivateRoomAllowedLicenses = new HashSet<string>
    {
        "1000001",
        "1000002",
        "1000003",
    };
    public const ForceMobileViewType FORCE_VIEW_TYPE = ForceMobileViewType.Default;
    public const bool FORCE_MOBILE_VIEW = false;
    public const bool ENABLE_CUSTOM_MOBILE_SCROLL = true;

    public const bool FORCE_LOCAL_FFSC_SERVER = false;

    /// <summary>
    /// For testing only. Otherwise, the password should be filled through the UI
    /// </summary>
    public const bool DEBUG_AUTOMATICALLY_FILL_FICHE_PASSWORD = false;
    public const bool IS_SPEC_TEST_MODE = false;
    public const bool DEBUG_SHORTEN_BASE_LETTERS_PULL = false;
    public const bool BYPASS_PASSWORD = false;
    public const bool ForceDisplayBubbles = false;
    public const bool LogAnalyticsEventsInConsole =
#if FORCE_DEBUG
        true;
#else
        false;
#endif
    public const bool UseIap = true;
}
