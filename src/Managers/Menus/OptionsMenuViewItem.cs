/*
 * Represents one options row: a checkbox image whose sprite reflects IsChecked, a label and an
 * info button. Init wires the click callback and the info action. ItemClicked flips the state and
 * reports it through that callback, while UpdateItem sets the state from outside without calling
 * it.
 */
using System;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Managers.Menus
{
  public class OptionsMenuViewItem : MenuViewItem
  {
    public Image checkboxImage;
    public Button infoButton;
    public Image infoIconImage;

    private Action<bool> EnableAction { get; set; }
    private bool IsChecked { get; set; }

    /// <summary>
    /// The checkbox and info icon are drawn larger on mobile, at 0.9 and 0.6 instead of 0.7 and
    /// 0.5.
    /// </summary>
    private void Awake()
    {
      var checkboxScale = PlatformTool.IsMobile ? 0.9f : 0.7f;
      var infoScale = PlatformTool.IsMobile ? 0.6f : 0.5f;
      checkboxImage.transform.localScale = new Vector3(checkboxScale, checkboxScale, 1f);
      infoIconImage.transform.localScale = new Vector3(infoScale, infoScale, 1f);
    }

    public void UpdateItem(bool isChecked)
    {
      IsChecked = isChecked;
      UpdateCheckboxImage();
    }

    private void UpdateCheckboxImage()
    {
      // Loads the sprite from Resources on every state change.
      checkboxImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(IsChecked ? "checkbox_checked_background" : "checkbox_unchecked_background"));
    }

    public void Init(bool isVisible, string text, Action<bool> enableAction, Action infoAction)
    {
      itemLayout.SetActive(isVisible);
      EnableAction = enableAction;
      itemText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
      itemText.text = text;
      // Removing old listeners first means a repeated Init leaves only one info handler.
      infoButton.onClick.RemoveAllListeners();
      infoButton.onClick.AddListener(() => infoAction());
      InitButtonUi();
    }

    public void ItemClicked()
    {
      // The state flips and the checkbox redraws before the callback runs, so the callback
      // receives the new value.
      IsChecked = !IsChecked;
      UpdateCheckboxImage();
      EnableAction?.Invoke(IsChecked);
    }

    protected override void InitButtonUi()
    {
      InitButtonUi(infoButton);
      base.InitButtonUi();
    }
  }
}
