/*
 * Turns a failed Firebase task's AggregateException into a French message for the user.
 * GetExceptionErrorCode looks for a FirebaseException in the first inner exception or one level
 * below it, and falls back to the Unknown code. The public methods map that code to a fixed French
 * text; when no text is mapped, GetFrenchErrorMessage uses the raw message of the first inner
 * exception.
 */
using System;
using System.Linq;
using Firebase;

namespace Firebase
{
    public static class FirebaseHelper
    {
        /// <summary>
        /// Only InnerExceptions[0] is inspected, first directly and then through its own
        /// InnerException. Any exception thrown while inspecting is ignored, and the Unknown code
        /// is returned.
        /// </summary>
        static int GetExceptionErrorCode(AggregateException taskException)
        {
            try
            {
                if (taskException != null && taskException.InnerExceptions.Any())
                {
                    var firstInnerException = taskException?.InnerExceptions[0];
                    if (firstInnerException is FirebaseException firstFirebaseException)
                    {
                        var errorCode = firstFirebaseException.ErrorCode;
                        return errorCode;
                    }

                    if (firstInnerException.InnerException is FirebaseException secondFirebaseException)
                    {
                        var errorCode = secondFirebaseException.ErrorCode;
                        return errorCode;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return (int)FirebaseErrorCode.Unknown;
        }

        static string GetExceptionErrorMessage(AggregateException taskException)
        {
            // Returns null when taskException is null; otherwise it returns the message of the
            // first inner exception, with no error-code mapping.
            return taskException?.InnerExceptions[0].Message;
        }

        /// <summary>
        /// Example: the WrongPassword code gives "Le mot de passe est invalide.", while a code with
        /// no case gives the exception's own message.
        /// </summary>
        public static string GetFrenchErrorMessage(AggregateException taskException, bool isSigningUp = false)
        {
            var errorCode = GetExceptionErrorCode(taskException);
            return GetFrenchErrorMessage(errorCode, isSigningUp)
                ?? GetExceptionErrorMessage(taskException);
        }

        /// <summary>
        /// Because the Unknown code has a message, a missing or unrecognised Firebase code also
        /// counts as known here.
        /// </summary>
        public static bool IsKnownError(AggregateException taskException, bool isSigningUp = false)
        {
            var errorCode = GetExceptionErrorCode(taskException);
            return GetFrenchErrorMessage(errorCode, isSigningUp) != null;
        }

        static string GetFrenchErrorMessage(int errorCode, bool isSigningUp)
        {
            switch (errorCode)
            {
                // For Unknown, the isSigningUp flag picks the text: the same one as
                // EmailAlreadyInUse when signing up, otherwise the same one as UserNotFound.
                case (int)FirebaseErrorCode.Unknown:
                {
                    return isSigningUp? "L'adresse email est déjà utilisée par un autre compte."
                        : "L'adresse email ne correspond à aucun utilisateur.";
                }
                case (int)FirebaseErrorCode.EmailAlreadyInUse:
                {
                    return "L'adresse email est déjà utilisée par un autre compte.";
                }
                case (int)FirebaseErrorCode.WrongPassword:
                {
                    return "Le mot de passe est invalide.";
                }
                case (int)FirebaseErrorCode.UserNotFound:
                {
                    return "L'adresse email ne correspond à aucun utilisateur.";
                }

                default:
                {
                    return null;
                }
            }
        }
    }
}
