/*
 * Validates login, email and account-creation form input for non-licensed players. Each method
 * returns null when the input is acceptable, or a French message for the first failed check;
 * ValidateCreation reuses ValidateEmail.
 */
using System;
using System.Net.Mail;
using Utils;

namespace Account
{
    public static class NotLicencieAccountValidation
    {
        public static string ValidateLogin(string identifier, string password)
        {
            if (string.IsNullOrWhiteSpace(identifier)) return "L'identifiant doit être spécifié.";
            if (string.IsNullOrWhiteSpace(password)) return "Le mot de passe doit être spécifié.";
            return null;
        }

        public static string ValidateEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return "L'email doit être spécifié.";
            }

            string trimmedEmail = email.Trim();
            try
            {
                var parsedEmail = new MailAddress(trimmedEmail);
                // MailAddress accepts forms such as a display name followed by an address in angle
                // brackets. Requiring Address to equal the whole trimmed input rejects those
                // forms.
                if (parsedEmail.Address != trimmedEmail)
                {
                    return "L'adresse email est invalide.";
                }
            }
            catch (FormatException)
            {
                return "L'adresse email est invalide.";
            }

            return null;
        }

        public static string ValidateCreation(Civility civility, string lastName, string firstName,
            Country country, string email, string password, string confirmedPassword)
        {
            // Enum.IsDefined rejects integers cast to the enum that match no member, and EMPTY is
            // rejected explicitly as the unset choice.
            if (civility == Civility.EMPTY || !Enum.IsDefined(typeof(Civility), civility)) return "La civilité doit être spécifiée";
            if (country == Country.EMPTY || !Enum.IsDefined(typeof(Country), country)) return "Le pays doit être spécifié";
            if (string.IsNullOrWhiteSpace(lastName)) return "Le nom doit être spécifié";
            if (string.IsNullOrWhiteSpace(firstName)) return "Le prénom doit être spécifié";
            string emailError = ValidateEmail(email);
            if (emailError != null) return emailError;
            if (string.IsNullOrWhiteSpace(password)) return "Le mot de passe doit être spécifié";
            if (string.IsNullOrWhiteSpace(confirmedPassword)) return "Vous devez confirmer votre mot de passe";
            // Ordinal comparison, so passwords differing only in case do not match. Passwords are
            // never trimmed, only rejected when blank.
            if (!string.Equals(password, confirmedPassword, StringComparison.Ordinal)) return "Les deux mots de passe ne correspondent pas";
            return null;
        }
    }
}
