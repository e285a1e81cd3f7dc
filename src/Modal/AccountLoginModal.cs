/*
 * Login form for an account with identifier and password fields, a remember-me toggle and a
 * forgotten-password button. It runs in two modes, chosen by whether InitAndDisplay receives a
 * verification email address. Without one, stored credentials may be prefilled and the account
 * action opens the account creation modal. With one, the text says the identifier was emailed, and
 * the account action resends that email. Submitting validates the fields, locks the form through
 * TryBeginRequest and starts the login task; the form stays locked until CompleteRequest is
 * called.
 */
using AdvancedInputFieldPlugin;

namespace Modal
{

	public class AccountLoginModal : AccountFormModal
	{

		public AdvancedInputField identifierInputField;
		public AdvancedInputField passwordInputField;
		public UnityEngine.UI.Toggle rememberMeToggle;
		public UnityEngine.UI.Button accountActionButton;
		public UnityEngine.UI.Button forgottenPasswordButton;

		/// <summary>
		/// Null selects the normal mode; a value selects the after-verification mode and is reused
		/// by the resend and forgotten-password actions.
		/// </summary>
		private string VerificationEmail
		{
			get;
			set;
		}

		private System.Action LoginContinuation
		{
			get;
			set;
		}

		public bool HasLoginContinuation => LoginContinuation != null;

		public void SetLoginContinuation(System.Action continuation)
		{
			LoginContinuation = continuation;
		}

		/// <summary>
		/// Returns the stored action and clears it, so a second take returns null.
		/// </summary>
		public System.Action TakeLoginContinuation()
		{
			System.Action continuation = LoginContinuation;
			LoginContinuation = null;
			return continuation;
		}

		/// <summary>
		/// Drops any pending continuation when the modal closes, so it cannot run after a later
		/// login.
		/// </summary>
		public override void Dismiss()
		{
			LoginContinuation = null;
			base.Dismiss();
		}

		/// <summary>
		/// A new array on each access; its order makes Next move from identifier to password, and
		/// Done on the password field submits.
		/// </summary>
		protected override AdvancedInputField[] InputFields => new[] { identifierInputField, passwordInputField };
		protected override System.Collections.Generic.IEnumerable<UnityEngine.UI.Selectable> AdditionalControls => new UnityEngine.UI.Selectable[]
		{
			rememberMeToggle,
			accountActionButton,
			forgottenPasswordButton
		};


		public void InitAndDisplay(string verificationEmail = null)
		{
			VerificationEmail = verificationEmail;

			passwordInputField.ContentType = ContentType.PASSWORD;

			identifierInputField.Text = "";
			passwordInputField.Text = "";
			// Prefill only happens in normal mode, and only when the stored account is the kind
			// this form handles, remembering is on and login info exists. Otherwise both fields
			// stay empty.
			if (verificationEmail == null &&
				ClientServer.AccountInfo.StoredIsNotLicencie &&
				ClientServer.AccountInfo.RememberAccountInfo &&
				ClientServer.AccountInfo.HasStoredLoginInfo)
			{
				identifierInputField.Text = ClientServer.AccountInfo.StoredIdentifier;
				passwordInputField.Text = ClientServer.AccountInfo.StoredPassword;
			}

			// Set without notify so restoring the saved value does not write it back; it defaults
			// to on. Listeners are cleared before adding so reopening does not stack them.
			rememberMeToggle.SetIsOnWithoutNotify(
				Tools.PlayerPrefsTool.GetBool("remember_me_account_enabled_key", true));
			rememberMeToggle.onValueChanged.RemoveAllListeners();
			rememberMeToggle.onValueChanged.AddListener(value =>
				Tools.PlayerPrefsTool.SetBool("remember_me_account_enabled_key", value));

			// Hidden every time the modal opens.
			accountActionButton.gameObject.SetActive(false);

			forgottenPasswordButton.onClick.RemoveAllListeners();
			forgottenPasswordButton.onClick.AddListener(ForgottenPasswordButtonClicked);

			string informationText = verificationEmail == null
				? "Connectez-vous à votre compte non-licencié(e) ou créez-en un nouveau pour jouer en ligne."
				: "Un email a été envoyé à l'adresse //" + verificationEmail +
					"//, contenant votre identifiant.\n\n" +
					"Vérifiez votre boîte de réception (ou vos spams) et reportez ici votre identifiant.";

			// Fonts and Next/Done chaining are wired before the base modal is shown with the
			// title, text, button labels and the two actions.
			InitInputFields();
			InitAndDisplay(
				"Connexion",
				informationText,
				verificationEmail == null ? "Créer un compte" : "Renvoyer l'email",
				"Se connecter",
				AccountActionButtonClicked,
				TryLogin);

			// Focuses the first empty field. When both fields are prefilled, nothing is selected.
			if (string.IsNullOrEmpty(identifierInputField.Text))
			{
				identifierInputField.Select();
			}
			else if (string.IsNullOrEmpty(passwordInputField.Text))
			{
				passwordInputField.Select();
			}
		}

		private void TryLogin()
		{
			// A running request or a validation message stops the submit. The identifier is
			// trimmed when sent; the password is sent as typed.
			if (IsRequestInProgress ||
				ShowValidationError(Account.NotLicencieAccountValidation.ValidateLogin(
					identifierInputField.Text, passwordInputField.Text)))
			{
				return;
			}

			if (TryBeginRequest())
			{
				ClientServer.AccountServerTask.RunLogInAsNotLicencieTask(
					identifierInputField.Text.Trim(),
					passwordInputField.Text,
					rememberMeToggle.isOn);
			}
		}

		private void AccountActionButtonClicked()
		{
			if (IsRequestInProgress)
			{
				return;
			}

			// Normal mode opens account creation without locking; verification mode locks the form
			// while the email is resent.
			if (VerificationEmail == null)
			{
				Managers.UiManager.CommonUiManager.ModalsManager.DisplayCreateAccountModal();
			}
			else if (TryBeginRequest())
			{
				ClientServer.AccountServerTask.RunSendVerificationEmailTask(VerificationEmail);
			}
		}

		private void ForgottenPasswordButtonClicked()
		{
			if (!IsRequestInProgress)
			{
				Managers.UiManager.CommonUiManager.ModalsManager.DisplayAccountPasswordResetModal(VerificationEmail);
			}
		}

		/// <summary>
		/// Clears only the password, so the identifier stays for another attempt.
		/// </summary>
		public void ResetPasswordField()
		{
			passwordInputField.Text = "";
		}
	}

}
