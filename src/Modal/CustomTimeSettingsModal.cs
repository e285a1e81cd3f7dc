/*
 * Asks for a custom round length in minutes and hands the result back to the GameStartModal that
 * opened it. InitAndDisplay must store that modal and the round time before InitUi, which fills
 * the field from RoundTime. On validation GameStartModal may reject the value, in which case a
 * toast is shown and the modal stays open; otherwise time settings and chrono options are built
 * and the modal is dismissed.
 */
using System.Linq;
using AdvancedInputFieldPlugin;
using Game;
using Tools;
using TMPro;
using UiUtils;
using UnityEngine;

namespace Modal
{
  public class CustomTimeSettingsModal : AskModal
  {
    [SerializeField] public TextMeshProUGUI mainText;
    [SerializeField] public TextMeshProUGUI minText;
    [SerializeField] public AdvancedInputField timeInputField;

    internal GameStartModal GameStartModal { get; private set; }
    private int RoundTime { get; set; }

    public void InitAndDisplay(GameStartModal gameStartModal, int roundTime)
    {
      GameStartModal = gameStartModal;
      RoundTime = roundTime;

      InitUi();

      InitAndDisplay("Configuration du temps de jeu", null, null, "Valider", CancelButtonClicked,
        ValidateButtonClicked);
    }

    private void InitUi()
    {
      InitTexts();
      InitInputField();
    }

    private void InitTexts()
    {
      mainText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
      minText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);

      mainText.fontSize = GetMessageFontSize();
      minText.fontSize = GetMessageFontSize();
    }

    private void InitInputField()
    {
      InputFieldHelper.SetFont(timeInputField, TextTool.DefaultPlainTextFontType);
      // RoundTime is held in seconds and shown in minutes.
      timeInputField.Text = TimeTool.SecToMin(RoundTime).ToString();
      timeInputField.TextRenderer.FontSize = GetMessageFontSize();

      timeInputField.OnValueChanged.RemoveAllListeners();
      timeInputField.OnValueChanged.AddListener(TimeInputFieldValueChanged);
    }

    /// <summary>
    /// GameStartModal is told about the cancel before the modal is dismissed.
    /// </summary>
    private void CancelButtonClicked()
    {
      GameStartModal.CancelCustomTimeSettings();
      Dismiss();
    }

    private void ValidateButtonClicked()
    {
      // An empty field counts as 0 minutes, so GetEnteredTimeErrorMessage decides whether it is
      // accepted.
      var newTimeInMin = timeInputField.Text.Any() ? int.Parse(timeInputField.Text) : 0;

      var errorMessage = GameStartModal.GetEnteredTimeErrorMessage(newTimeInMin);

      if (errorMessage != null)
      {
        ToastManagerLocator.Get().ShowToast(errorMessage);
        return;
      }

      var classicTimeSettings = new ClassicTimeSettings(TimeTool.MinToSec(newTimeInMin), true);
      // The chrono threshold is the total time minus the alert offset, both taken from the
      // ClassicTimeSettings just built in seconds.
      var chronoOptions = new ChronoOptions(classicTimeSettings.Time - classicTimeSettings.AlertTimeFromEnd, true, true);
      GameStartModal.ValidateCustomTimeSettings(classicTimeSettings, chronoOptions);
      Dismiss();
    }

    private void TimeInputFieldValueChanged(string value)
    {
      // Input filtering is handled by the shared integer handler in CustomGameSettingsBonusLayout.
      CustomGameSettingsBonusLayout.IntegerInputFieldValueChanged(timeInputField, value);
    }
  }
}
