/*
 * Three-step search progress; a default-initialised value reads as Idle.
 */
namespace Utils {
    public enum WordsSearchState { Idle, Started, Ended }
}
