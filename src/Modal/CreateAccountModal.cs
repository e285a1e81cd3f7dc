/*
 * Collects the details needed to create an account and validates them locally. It starts the
 * server request only after the user acknowledges a notice that full names are displayed in game.
 * InitAndDisplay resets both dropdowns to their first entry and empties every input field before
 * opening the modal with TryCreateAccount as the positive action. Dropdown indices map straight
 * back to the Civilities and Countries arrays, so the option lists must be built from those arrays
 * in the same order. Request state goes through IsRequestInProgress and TryBeginRequest from the
 * AccountFormModal base.
 */
using AdvancedInputFieldPlugin;
using ClientServer;
using System.Collections.Generic;
using System.Linq;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{
    public class CreateAccountModal : AccountFormModal
    {
        public TMPro.TMP_Dropdown civilityDropdown;
        public TMPro.TMP_Dropdown countryDropdown;
        public AdvancedInputField lastNameInputField;
        public AdvancedInputField firstNameInputField;
        public AdvancedInputField emailInputField;
        public AdvancedInputField passwordInputField;
        public AdvancedInputField confirmedPasswordInputField;

        /// <summary>
        /// A new array is built on each access; the reset loop in InitAndDisplay empties every
        /// field listed here.
        /// </summary>
        protected override AdvancedInputField[] InputFields => new[]
        {
            lastNameInputField, firstNameInputField, emailInputField, passwordInputField, confirmedPasswordInputField,
        };

        protected override IEnumerable<Selectable> AdditionalControls => new Selectable[] { civilityDropdown, countryDropdown };

        /// <summary>
        /// Index 0 is the EMPTY placeholder, which the dropdown shows as a prompt label instead of
        /// a civility name.
        /// </summary>
        private static readonly Civility[] Civilities = { Civility.EMPTY, Civility.M, Civility.MME, Civility.OTHER, };
        /// <summary>
        /// Holds every Country enum value in declaration order; the dropdown is filled from this
        /// array, so a selected index maps back to the same Country.
        /// </summary>
        private static readonly Country[] Countries = System.Enum.GetValues(typeof(Country)).Cast<Country>().ToArray();
        
        public void InitAndDisplay()
        {
            civilityDropdown.ClearOptions();
            civilityDropdown.AddOptions(Civilities.Select(value => value == Civility.EMPTY ? "Choisir" : CivilityHelper.GetStrFromCivility(value)).ToList());
            // SetValueWithoutNotify selects the first entry without firing change listeners, and
            // RefreshShownValue then updates the caption.
            civilityDropdown.SetValueWithoutNotify(0);
            civilityDropdown.RefreshShownValue();
            countryDropdown.ClearOptions();
            countryDropdown.AddOptions(Countries.Select(value => value == Country.EMPTY ? "Choisir" : CountryHelper.GetStrFromCountry(value)).ToList());
            countryDropdown.SetValueWithoutNotify(0);
            countryDropdown.RefreshShownValue();
            emailInputField.ContentType = ContentType.EMAIL_ADDRESS;
            passwordInputField.ContentType = ContentType.PASSWORD;
            confirmedPasswordInputField.ContentType = ContentType.PASSWORD;
            foreach (AdvancedInputField inputField in InputFields)
            {
                inputField.Text = "";
            }
            InitInputFields();
            InitAndDisplay("Créer un compte",
                "Créez votre compte pour pouvoir vous abonner et jouer en ligne, en direct ou en différé.",
                positiveText: "Créer le compte", positiveAction: TryCreateAccount);
        }

        private void TryCreateAccount()
        {
            // A tap while a request is running is ignored, so the form cannot send twice.
            if (IsRequestInProgress)
            {
                return;
            }
            // The dropdown value is an index into the same array its options were built from.
            Civility civility = Civilities[civilityDropdown.value];
            Country country = Countries[countryDropdown.value];
            // Names and email are trimmed before validation and sending, while both passwords are
            // passed exactly as typed.
            string lastName = lastNameInputField.Text.Trim();
            string firstName = firstNameInputField.Text.Trim();
            string email = emailInputField.Text.Trim();
            string password = passwordInputField.Text;
            string confirmedPassword = confirmedPasswordInputField.Text;
            // When ShowValidationError returns true, the method stops here, and no notice or
            // request follows.
            if (ShowValidationError(Account.NotLicencieAccountValidation.ValidateCreation(
                civility, lastName, firstName, country, email, password, confirmedPassword)))
            {
                return;
            }
            UnfocusInputFields();
            // The request is started only from the Continue callback of this notice. The values it
            // sends are the ones read and validated above, not re-read when the button is pressed.
            ModalsManager.StaticDisplayAskModal("Affichage du nom", "Dans le but de réduire les litiges et les incivilités lors des parties, le nom complet des joueur(se)s sera affiché en jeu.",
                "Continuer", () =>
                {
                    // TryBeginRequest gates the server call, so the task runs only when it returns
                    // true.
                    if (TryBeginRequest())
                    {
                        AccountServerTask.RunCreateAccountTask(civility, lastName, firstName, country, email, password);
                    }
                }, dismissOnButtonClicked: true, displayCrossToQuit: true);
        }
    }
}
