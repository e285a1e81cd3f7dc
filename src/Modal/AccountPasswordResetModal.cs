/*
 * Single-field form that asks for the account email and, once it validates, locks the form and
 * starts the password reset task with the trimmed address. An email passed to InitAndDisplay
 * prefills the field, and null leaves it empty. The only field is both first and last, so the
 * keyboard's Done key submits, and it is focused each time the modal opens.
 */
using AdvancedInputFieldPlugin;

namespace Modal
{

    public class AccountPasswordResetModal : AccountFormModal
    {

        public AdvancedInputField emailInputField;

        protected override AdvancedInputField[] InputFields => new[] { emailInputField };

        public void InitAndDisplay(string email = null)
        {
            emailInputField.ContentType = global::AdvancedInputFieldPlugin.ContentType.EMAIL_ADDRESS;
            emailInputField.Text = email ?? "";

            InitInputFields();
            InitAndDisplay(
                "Identifiant/mot de passe oublié",
                "Saisissez l'adresse email utilisée pour créer votre compte.\n" +
                "Vous recevrez votre identifiant et un lien pour réinitialiser votre mot de passe.",
                null,
                "Envoyer l'email",
                null,
                TrySend);
            emailInputField.Select();
        }

        private void TrySend()
        {
            if (IsRequestInProgress ||
                ShowValidationError(Account.NotLicencieAccountValidation.ValidateEmail(emailInputField.Text)))
            {
                return;
            }

            if (TryBeginRequest())
            {
                ClientServer.AccountServerTask.RunReinitPasswordTask(emailInputField.Text.Trim());
            }
        }
    }

}
