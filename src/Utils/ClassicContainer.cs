/*
 * A GameContainer bound to ClassicTimeSettings that adds nothing beyond passing its four arguments
 * to the base constructor.
 */
namespace Utils {
    using Game;

    public class ClassicContainer : GameContainer<ClassicTimeSettings> {
        public ClassicContainer(GameSettings gameSettings, bool? isJokerGame, ClassicTimeSettings timeSettings, int odsNum)
            : base(gameSettings, isJokerGame, timeSettings, odsNum) {
        }
    }
}
