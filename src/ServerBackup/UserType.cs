/*
 * Three user kinds; LICENCIE has value zero and is the default.
 */
namespace ServerBackup
{
    public enum UserType
    {
        LICENCIE,
        NOT_LICENCIE,
        BOT
    }
}
