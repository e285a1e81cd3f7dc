/*
 * Four account levels, numbered from Anonymous at zero to Admin at three.
 */
namespace Firebase
{
    public enum FirebaseUserState
    {
        Anonymous,
        Standard,
        Tester,
        Admin
    }
}
