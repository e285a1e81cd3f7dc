/*
 * Level enum whose default, value zero, is NOT_SPECIFIED.
 */
namespace Utils {
    public enum VocLevel { NOT_SPECIFIED, CHILD, TEENAGER, ADULT }
}
