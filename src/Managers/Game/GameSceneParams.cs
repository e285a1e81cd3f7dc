/*
 * Holds one static flag that lasts across scene loads for the lifetime of the app.
 */
namespace Managers.Game
{
    public static class GameSceneParams
    {
        public static bool StartsDirectly
        {
            get;
            set;
        }
    }
}
