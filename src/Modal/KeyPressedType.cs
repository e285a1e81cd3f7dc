/*
 * The four keys a modal can report as pressed; Enter has value zero and is the default.
 */
namespace Modal
{
    public enum KeyPressedType
    {
        Enter,
        Back,
        Space,
        InterrogationPoint,
    }
}
