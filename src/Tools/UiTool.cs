/*
 * Static helpers for Unity UI: they spin a progress image, set image and text colors and alphas,
 * build button color blocks, map a curve sample into a value range, and form resource paths. The
 * button color methods copy the Button's ColorBlock struct, edit that copy, and assign it back.
 * When a refresh is wanted, they zero the fade duration and reselect the button through the
 * current EventSystem so the new tint shows at once. They then restore the saved fade duration. On
 * mobile, the highlighted color is always overwritten with the normal color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tools {

public static class UiTool
{
	const float ProgressIconSpinSpeed = 0.5f;

	/// <summary>
	/// Must be called once per frame for a steady spin; a null or inactive image makes it return
	/// without rotating.
	/// </summary>
	public static void RotateProgressIcon(Image progressIconImage)
	{
	    // Rotate the progress icon for a nice spinning effect
	    if (progressIconImage != null && progressIconImage.gameObject.activeInHierarchy) {
		    // Scaling by frame time gives 180 degrees per second at any frame rate; at 60 fps that
		    // is 3 degrees per frame.
		    var rotationAmount = 180 * Time.deltaTime;
		    // A negative z angle turns the icon clockwise on screen.
		    progressIconImage.transform.Rotate(0, 0, -rotationAmount);
	    }
	}

    public static void UpdateViewImageColor(Button button, Color color) => UpdateViewImageColor(button.gameObject, color);
    /// <summary>
    /// The GameObject must carry an Image, since the color is set on whatever GetComponent returns.
    /// </summary>
    public static void UpdateViewImageColor(GameObject gameObject, Color color) => UpdateViewImageColor(gameObject.GetComponent<Image>(), color);
    public static void UpdateViewImageColor(Image image, Color color)
    {
        image.color = color;
    }

    /// <summary>
    /// Each color left null keeps the button's current value for that state.
    /// </summary>
    public static void ApplyButtonColors(Button button, Color? baseColor = null, Color? hoverColor = null, Color? pressedColor = null, Color? disabledColor = null, bool refreshCurrentState = false)
    {
        var colors = button.colors;
        // Saved so a forced zero fade during the refresh can be put back afterwards.
        var originalFadeDuration = colors.fadeDuration;

        if (refreshCurrentState)
        {
            // Ignore transition while forcing a fresh state refresh.
            colors.fadeDuration = 0.0f;
        }

        if (baseColor.HasValue)
        {
            colors.normalColor = baseColor.Value;
            // The selected color follows the base color so a button that keeps focus after a click
            // looks the same as an idle one.
            colors.selectedColor = baseColor.Value;
        }

        if (hoverColor.HasValue)
        {
            colors.highlightedColor = hoverColor.Value;
        }

        if (pressedColor.HasValue)
        {
            colors.pressedColor = pressedColor.Value;
        }

        if (disabledColor.HasValue)
        {
            colors.disabledColor = disabledColor.Value;
        }

        if (PlatformTool.IsMobile)
        {
            // This overrides any hoverColor passed in, so a touch never leaves a hover tint
            // behind.
            colors.highlightedColor = colors.normalColor;
        }

        // ColorBlock is a struct, so edits to the local copy take effect only when assigned back
        // here.
        button.colors = colors;

        if (refreshCurrentState)
        {
            // Reselecting while the fade is zero makes the button redraw its current state with
            // the new colors instantly; only then is the original fade restored.
            RefreshSelectableState(button);
            colors = button.colors;
            colors.fadeDuration = originalFadeDuration;
            button.colors = colors;
        }
    }
    /// <summary>
    /// Derives every state from one color by alpha: with reversed false it gives normal 1,
    /// highlighted 0.75 and pressed 0.5; with reversed true, normal 0 and highlighted 0.25.
    /// Disabled falls back to alpha 0.5. Unlike the other overload, it always refreshes.
    /// </summary>
    public static void ApplyButtonColors(Button button, Color baseColor, Color? disabledColor = null, bool reversed = false)
    {
        var colors = button.colors;
        var originalFadeDuration = colors.fadeDuration;

        colors.fadeDuration = 0.0f;
        colors.normalColor = baseColor.WithAlpha(reversed? 0 : 1);
        colors.selectedColor = colors.normalColor;
        colors.highlightedColor = baseColor.WithAlpha(reversed? 0.25f : 0.75f);
        colors.pressedColor = baseColor.WithAlpha(0.5f);
        colors.disabledColor = disabledColor ?? baseColor.WithAlpha(0.5f);
        if (PlatformTool.IsMobile)
        {
            colors.highlightedColor = colors.normalColor;
        }

        button.colors = colors;
        RefreshSelectableState(button);

        colors = button.colors;
        colors.fadeDuration = originalFadeDuration;
        button.colors = colors;
    }

    /// <summary>
    /// disabledColor is passed by position into the fifth parameter, so a null leaves the disabled
    /// tint unchanged.
    /// </summary>
    public static void ApplyWhiteButtonColor(Button button, Color? disabledColor = null)
    {
        ApplyButtonColors(
            button,
            baseColor: Colors.WhiteButtonBaseColor,
            hoverColor: Colors.WhiteButtonHoverColor,
            pressedColor: Colors.WhiteButtonPressedColor,
            disabledColor);
    }

	/// <summary>
	/// Uses the hover color for the disabled state.
	/// </summary>
	public static void ApplyMobileWhiteButtonColor(Button button)
	{
		ApplyButtonColors(
			button,
			baseColor: Colors.WhiteButtonBaseColor,
			hoverColor: Colors.WhiteButtonHoverColor,
			pressedColor: Colors.WhiteButtonPressedColor,
			disabledColor: Colors.WhiteButtonHoverColor);
	}

    public static void UpdateAlpha(Image image, float alpha)
    {
        var color = image.color;
        color.a = alpha;
        image.color = color;
    }

    public static void UpdateAlpha(TextMeshProUGUI text, float alpha)
    {
        var color = text.color;
        color.a = alpha;
        text.color = color;
    }

    public static float Evaluate(AnimationCurve animationCurve, float timeScale, float startValue, float endValue)
    {
        // Maps a curve output of 0 to startValue and 1 to endValue; a curve value of 0.5 with
        // start 10 and end 30 gives 20, and outputs outside 0 to 1 go beyond the range.
        return animationCurve.Evaluate(timeScale) * (endValue - startValue) + startValue;
    }

    public static string GetIconFilepath(string filename)
    {
        return $"Images/Icons/{filename}";
    }

    public static string GetBackgroundFilepath(string filename)
    {
        return $"Images/Background/{filename}";
    }

    /// <summary>
    /// Does nothing without an EventSystem or when another object is selected; deselecting then
    /// reselecting makes the selectable re-evaluate its visual state.
    /// </summary>
    private static void RefreshSelectableState(Selectable selectable)
    {
        if (EventSystem.current == null)
        {
            return;
        }

        if (EventSystem.current.currentSelectedGameObject == selectable.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        }
    }
}

}
