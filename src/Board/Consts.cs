namespace Board
{
    public static class Consts
    {
        /// <summary>
        /// Squares per board side.
        /// </summary>
        public const int BOARD_UNIT_LENGTH = Utils.Constants.BOARD_SIDE_TILES_NUMBER;
    }
}
