/*
 * Keeps, for each board row and each column, a map from a square's position to a per-letter int
 * map, and derives anchor squares from it. Horizontal entries are keyed by line then column, and
 * vertical ones by column then line, so one square sits at [line][col] in one array and
 * [col][line] in the other. Writes and the anchor lookups take one shared lock. Both constructors
 * fill every array slot before any lookup can run.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Board {
public sealed class CrossChecks {
  private object CrossChecksLock { get; } = new();
  /// <summary>
  /// Indexed by line; each inner key is a column whose value is that square's per-letter map.
  /// </summary>
  private Dictionary<int, Dictionary<char, int>>[] HorizontalCrossChecks { get; } = new Dictionary<int, Dictionary<char, int>>[Consts.BOARD_UNIT_LENGTH];
  /// <summary>
  /// Indexed by column; each inner key is a line index.
  /// </summary>
  private Dictionary<int, Dictionary<char, int>>[] VerticalCrossChecks { get; }   = new Dictionary<int, Dictionary<char, int>>[Consts.BOARD_UNIT_LENGTH];

  public CrossChecks() {
    Clear();
  }

  /// <summary>
  /// Builds new outer dictionaries under the source's lock, but the per-letter maps are the same
  /// objects as in the source, so changing one changes the other.
  /// </summary>
  public CrossChecks(CrossChecks crossChecks) {
    // The log calls mark asking for the lock (true), holding it (false) and letting it go.
    Logger.TryLogLockInfo("CrossChecksLock 1", true);
    lock (crossChecks.CrossChecksLock) {
      Logger.TryLogLockInfo("CrossChecksLock 1", false);
      for (int lineColIndex = 0; lineColIndex < Consts.BOARD_UNIT_LENGTH; lineColIndex++) {
        HorizontalCrossChecks[lineColIndex] = crossChecks.HorizontalCrossChecks[lineColIndex].ToDictionary(entry => entry.Key, entry => entry.Value);
        VerticalCrossChecks[lineColIndex]   = crossChecks.VerticalCrossChecks[lineColIndex].ToDictionary(entry => entry.Key, entry => entry.Value);
      }
    }
    Logger.TryLogLockInfo("CrossChecksLock 1", Logger.LockState.Release);
  }

  /// <summary>
  /// Tests every square, so it makes BOARD_UNIT_LENGTH squared IsAnchor calls.
  /// </summary>
  private int Numbers {
    get {
      int numbers = 0;
      for (int lineIndex = 0; lineIndex < Consts.BOARD_UNIT_LENGTH; lineIndex++) {
        for (int colIndex = 0; colIndex < Consts.BOARD_UNIT_LENGTH; colIndex++) {
          if (IsAnchor(lineIndex, colIndex)) {
            numbers++;
          }
        }
      }
      return numbers;
    }
  }

  public void Clear() {
    Logger.TryLogLockInfo("CrossChecksLock 2", true);
    lock (CrossChecksLock) {
      Logger.TryLogLockInfo("CrossChecksLock 2", false);
      for (int lineColIndex = 0; lineColIndex < Consts.BOARD_UNIT_LENGTH; lineColIndex++) {
        // Replacing each slot instead of emptying it leaves any dictionary handed out earlier by
        // GetCrossCheck holding its old entries.
        HorizontalCrossChecks[lineColIndex] = new Dictionary<int, Dictionary<char, int>>();
        VerticalCrossChecks[lineColIndex]   = new Dictionary<int, Dictionary<char, int>>();
      }
    }
    Logger.TryLogLockInfo("CrossChecksLock 2", Logger.LockState.Release);
  }

  /// <summary>
  /// Returns the live dictionary, not a copy, so callers see later changes.
  /// </summary>
  public Dictionary<int, Dictionary<char, int>> GetCrossCheck(int lineColIndex, Direction direction) =>
    direction == Direction.HORIZONTAL ? HorizontalCrossChecks[lineColIndex] : VerticalCrossChecks[lineColIndex];

  public void AddCrossCheckAtSquare(int lineIndex, int colIndex, Direction direction, Dictionary<char, int> scoreFromCharacter) {
    int           lineColIndex = direction == Direction.HORIZONTAL ? lineIndex : colIndex;
    int           wordColIndex = direction == Direction.HORIZONTAL ? colIndex : lineIndex;
    Dictionary<int, Dictionary<char, int>>[] crossChecks = direction == Direction.HORIZONTAL ? HorizontalCrossChecks : VerticalCrossChecks;

    Logger.TryLogLockInfo("CrossChecksLock 3", true);
    lock (CrossChecksLock) {
      Logger.TryLogLockInfo("CrossChecksLock 3", false);
      // Dictionary.Add throws if this square already has an entry in this direction, so an old
      // entry must be removed before a new one is added.
      crossChecks[lineColIndex].Add(wordColIndex, scoreFromCharacter);
    }
    Logger.TryLogLockInfo("CrossChecksLock 3", Logger.LockState.Release);
  }

  /// <summary>
  /// Removing a square that has no entry changes nothing.
  /// </summary>
  public void RemoveCrossCheckAt(Square square, Direction direction) {
    Logger.TryLogLockInfo("CrossChecksLock 4", true);
    lock (CrossChecksLock) {
      Logger.TryLogLockInfo("CrossChecksLock 4", false);
      if (direction == Direction.HORIZONTAL) {
        HorizontalCrossChecks[square.LineIndex].Remove(square.ColIndex);
      } else {
        VerticalCrossChecks[square.ColIndex].Remove(square.LineIndex);
      }
    }
    Logger.TryLogLockInfo("CrossChecksLock 4", Logger.LockState.Release);
  }

  /// <summary>
  /// Clears the square in its own direction and in the orthogonal one.
  /// </summary>
  public void RemoveCrossCheckAt(SquareMove square) {
    RemoveCrossCheckAt(square, square.Direction);
    RemoveCrossCheckAt(square, DirectionHelper.GetOrthogDirection(square.Direction));
  }

  /// <summary>
  /// A square is an anchor when either direction holds an entry for it, even one with an empty
  /// letter map.
  /// </summary>
  public bool IsAnchor(int lineIndex, int colIndex) =>
    GetCrossCheckValue(HorizontalCrossChecks, lineIndex, colIndex) is not null || GetCrossCheckValue(VerticalCrossChecks, colIndex, lineIndex) is not null;

  private               Dictionary<char, int> GetCrossCheckValue(Dictionary<int, Dictionary<char, int>>[] crossChecks, int lineIndex, int colIndex) {
    lock (CrossChecksLock) {
      Dictionary<int, Dictionary<char, int>> rowCrossCheck = crossChecks[lineIndex];
      return rowCrossCheck.TryGetValue(colIndex, out Dictionary<char, int> value) ? value : null;
    }
  }

  public bool IsAnchor(SquareMove square) => IsAnchor(square.LineIndex, square.ColIndex);

  private Dictionary<char, int> GetCrossCheckAt(SquareMove squareMove)                              => GetCrossCheckAt(squareMove.LineIndex, squareMove.ColIndex, squareMove.Direction);
  /// <summary>
  /// Returns null when the square has no entry in that direction.
  /// </summary>
  public Dictionary<char, int> GetCrossCheckAt(int lineIndex, int colIndex, Direction direction) {
    if (direction == Direction.HORIZONTAL) {
      return !HorizontalCrossChecks[lineIndex].TryGetValue(colIndex, out Dictionary<char, int> value) ? null : value;
    }

    return VerticalCrossChecks[colIndex].TryGetValue(lineIndex, out Dictionary<char, int> value1) ? value1 : null;
  }

  /// <summary>
  /// Scans positions from 0 upward along one row (horizontal) or column (vertical), so the list
  /// comes out ascending; for example, horizontal lane 4 tests (4,0), (4,1) and so on.
  /// </summary>
  public List<int> GetSortedAnchors(int lineColIndex, Direction direction) {
    var anchors = new List<int>();

    for (int wordColIndex = 0; wordColIndex < Consts.BOARD_UNIT_LENGTH; wordColIndex++) {
      if (IsAnchor(direction == Direction.HORIZONTAL ? lineColIndex : wordColIndex, direction == Direction.VERTICAL ? lineColIndex : wordColIndex)) {
        anchors.Add(wordColIndex);
      }
    }

    return anchors;
  }
}}
