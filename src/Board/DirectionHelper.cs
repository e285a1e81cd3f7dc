/*
 * Maps HORIZONTAL to VERTICAL, and every other direction to HORIZONTAL.
 */
namespace Board {
public static class DirectionHelper {
  public static Direction GetOrthogDirection(Direction direction) =>
    direction switch {
      Direction.HORIZONTAL => Direction.VERTICAL,
      _ => Direction.HORIZONTAL
    };
}
}
