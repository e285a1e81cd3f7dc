namespace Firebase
{
    /// <summary>
    /// Error codes of failed account requests that FirebaseHelper turns into French messages;
    /// Unknown is also what it answers when no code can be read.
    /// </summary>
    public enum FirebaseErrorCode
    {
        Unknown = 1,
        EmailAlreadyInUse,
        WrongPassword,
        UserNotFound
    }
}
