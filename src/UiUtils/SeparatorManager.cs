/*
 * Lets the user drag a vertical handle to resize the right-hand panel of a canvas. The panel width
 * is kept between 30% of the canvas width (capped at 600) and half of it. Pointer events set hover
 * and drag flags, and those flags decide whether the resize cursor is shown. Pointer down records
 * where the handle was grabbed; each drag event turns the pointer position into a right-panel
 * width, applies it to the LayoutElement, stores it in PlayerPrefs, and asks for a board refresh.
 * Board refreshes are merged into one per frame. Start and OnSizeChanged re-apply the saved width,
 * or a fallback width when it no longer fits.
 */
using Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UiUtils
{
	public class SeparatorManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
	{
		public CanvasManager canvasManager;
		public BoardLayout boardLayout;

		[Header("Refs")]
		[SerializeField] RectTransform root;
		[SerializeField] LayoutElement rightLayoutElement;

		[Header("Cursor")]
		[SerializeField] Texture2D resizeCursor;
		[SerializeField, Min(16)] int macOsCursorMaxSize = 32;

		const CursorMode CURSOR_MODE = CursorMode.Auto;

		Texture2D RuntimeCursorTexture { get; set; }
		Vector2 RuntimeCursorHotspot { get; set; }

		/// <summary>
		/// Midpoint of the allowed range; for a canvas 1600 wide, Min = min(600, 480) = 480, Max =
		/// 800, so the default is 640.
		/// </summary>
		float DefaultRightWidth => (MinRightWidth + MaxRightWidth) / 2;

		/// <summary>
		/// The 600 cap only wins on canvases wider than 2000; for 3000 the range is 600 to 1500.
		/// </summary>
		float MinRightWidth => Mathf.Min(600, canvasManager.CanvasSize.x * 0.3f);

		float MaxRightWidth => canvasManager.CanvasSize.x * 0.5f;

		bool IsHovered { get; set; }   // curseur au-dessus du handle
		bool IsDragging { get; set; }  // drag en cours
		/// <summary>
		/// Pointer X minus handle centre X, both measured from the root's left edge, so the handle
		/// keeps the point where it was grabbed instead of jumping to the cursor.
		/// </summary>
		float DragOffsetX { get; set; } // offset entre la souris et la cible du drag

		/// <summary>
		/// Static and backed by a fixed PlayerPrefs key, so the width survives sessions. It is only
		/// written when a width falls inside the current range.
		/// </summary>
		static float RightPanelUserWidth // Saved width
		{
			get => PlayerPrefsTool.GetFloat("right_panel_user_width_key");
			set => PlayerPrefsTool.SetFloat("right_panel_user_width_key", value);
		}

		#region Cursor image
		void Awake()
		{
			BuildRuntimeCursor();
		}

		void OnDestroy()
		{
			// Only a resized copy made by BuildRuntimeCursor is destroyed; the serialized asset
			// itself is never destroyed here.
			if (RuntimeCursorTexture != null && RuntimeCursorTexture != resizeCursor)
				Destroy(RuntimeCursorTexture);
		}

		void BuildRuntimeCursor()
		{
			if (resizeCursor == null)
				return;

			// By default the asset is used as is; it is only replaced on macOS when it exceeds
			// macOsCursorMaxSize.
			RuntimeCursorTexture = resizeCursor;

			// Pour cette résolution du curseur, les performances sur MacOS sont acceptables
			if (Application.platform == RuntimePlatform.OSXEditor ||
				Application.platform == RuntimePlatform.OSXPlayer)
			{
				// Each side is capped separately. A 64x64 asset with a limit of 32 gives a 32x32
				// copy; a 24x24 asset gives no copy, because neither side changes.
				int width = Mathf.Min(resizeCursor.width, macOsCursorMaxSize);
				int height = Mathf.Min(resizeCursor.height, macOsCursorMaxSize);

				if (width > 0 && height > 0 && (width != resizeCursor.width || height != resizeCursor.height))
					RuntimeCursorTexture = ResizeTexture(resizeCursor, width, height);
			}

			// The hotspot is the texture centre, so the click point sits in the middle of the
			// resize icon.
			RuntimeCursorHotspot = new Vector2(RuntimeCursorTexture.width * 0.5f, RuntimeCursorTexture.height * 0.5f);
		}

		static Texture2D ResizeTexture(Texture2D source, int width, int height)
		{
			// Saved so that the global active render target can be restored after the pixels are
			// read.
			RenderTexture previousTarget = RenderTexture.active;
			RenderTexture resizeTarget = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32,
																	RenderTextureReadWrite.sRGB);

			// Blit scales the source to the temporary target's size. ReadPixels reads from
			// RenderTexture.active, which is why the target is made active next.
			Graphics.Blit(source, resizeTarget);
			RenderTexture.active = resizeTarget;

			Texture2D resized = new Texture2D(width, height, TextureFormat.RGBA32, false);
			resized.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			// Uploads the pixels without generating mipmaps and keeps the texture readable.
			resized.Apply(false, false);

			RenderTexture.active = previousTarget;
			RenderTexture.ReleaseTemporary(resizeTarget);

			return resized;
		}
		#endregion

		#region ResizeManager
		void Start()
		{
			float savedWidth = RightPanelUserWidth;
			// The saved width is checked against the current canvas size before use, so a stale
			// value cannot push the panel out of range.
			TryUpdateWidth(savedWidth);
		}

		/// <summary>
		/// There are three outcomes. A width in range is applied and saved. An out-of-range width
		/// with a valid range applies the default without overwriting the saved value, so returning
		/// to the earlier resolution restores it. If Min exceeds Max, Max is applied.
		/// </summary>
		void TryUpdateWidth(float userWidth)
		{
			if (userWidth >= MinRightWidth && userWidth <= MaxRightWidth)
			{
				SetRightLayoutWidth(userWidth);
				RightPanelUserWidth = userWidth;
			}
			else if (MinRightWidth <= MaxRightWidth)
				SetRightLayoutWidth(DefaultRightWidth); // Le joueur a peut être choisi une résolution différente de la précédente. La largeur n'est plus valide donc on va par défaut.
			else  // S'execute si la résolution du téléphone est trop faible
				SetRightLayoutWidth(MaxRightWidth);
		}

		/// <summary>
		/// Re-validates the stored width against the new canvas size.
		/// </summary>
		public void OnSizeChanged() => TryUpdateWidth(RightPanelUserWidth);

		public void OnPointerEnter(PointerEventData eventData)
		{
			IsHovered = true;
			UpdateCursor();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			IsHovered = false;

			// While dragging, the resize cursor stays even after the pointer leaves the thin
			// handle; OnPointerUp resets it.
			if (!IsDragging)
				UpdateCursor();
		}

		void UpdateCursor()
		{
			// Without a cursor asset the system cursor is never changed.
			if (RuntimeCursorTexture == null)
				return;

			if (IsHovered || IsDragging)
				Cursor.SetCursor(RuntimeCursorTexture, RuntimeCursorHotspot, CURSOR_MODE);
			else
				Cursor.SetCursor(null, Vector2.zero, CURSOR_MODE);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			IsDragging = true;

			float mouseX = GetMouseXFromLeft(eventData);
			float separatorX = GetSeparatorXFromLeft();
			// Example: pointer at 1010 and handle centre at 1000 give an offset of 10; a later
			// pointer at 900 then targets 890.
			DragOffsetX = mouseX - separatorX;

			UpdateCursor();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			IsDragging = false;
			UpdateCursor();
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!IsDragging)
				return;

			float rootWidth = root.rect.width;
			float mouseX = GetMouseXFromLeft(eventData);
			float targetX = mouseX - DragOffsetX;

			// The handle may sit between rootWidth - Max and rootWidth - Min. With root and canvas
			// both 1600 that is 800 to 1120, and a target of 890 gives a right width of 710.
			float minSeparatorX = rootWidth - MaxRightWidth;
			float maxSeparatorX = rootWidth - MinRightWidth;
			if (minSeparatorX < maxSeparatorX)
				targetX = Mathf.Clamp(targetX, minSeparatorX, maxSeparatorX);

			else  // S'execute si la résolution du téléphone est trop faible
				targetX = minSeparatorX;

			float rightWidth = rootWidth - targetX;
			// After clamping, the width normally passes the range test in TryUpdateWidth and is
			// saved.
			TryUpdateWidth(rightWidth);

			ScheduleBoardUpdate();

			// Marks the root so that the changed width is applied in the next layout pass.
			LayoutRebuilder.MarkLayoutForRebuild(root);
		}

		void SetRightLayoutWidth(float width)
		{
			// Setting both minWidth and preferredWidth pins the panel to this width; flexibleWidth
			// is left untouched.
			rightLayoutElement.minWidth = width;
			rightLayoutElement.preferredWidth = width;
		}
		#endregion

		/// <summary>
		/// Set on every drag event and consumed by the coroutine, so several events in one frame
		/// lead to a single board update.
		/// </summary>
		bool IsUpdateScheduled { get; set; }

		Coroutine UpdateCoroutine { get; set; }

		// Plusieurs events OnDrag peuvent être envoyés dans la même frame.
		void ScheduleBoardUpdate()
		{
			IsUpdateScheduled = true;

			// A coroutine is only started when none is pending; later calls in the same frame just
			// re-set the flag.
			if (UpdateCoroutine == null)
				UpdateCoroutine = StartCoroutine(UpdateBoardUiNextFrame());
		}

		System.Collections.IEnumerator UpdateBoardUiNextFrame()
		{
			// Resumes next frame, after the layout marked in OnDrag has been recalculated.
			yield return null;

			if (IsUpdateScheduled)
			{
				IsUpdateScheduled = false;
				boardLayout.UpdateUi(updateTiles: true, updateCellSize: true);
			}

			// Cleared so that the next drag event starts a new coroutine.
			UpdateCoroutine = null;
		}

		float GetMouseXFromLeft(PointerEventData eventData)
		{
			Canvas canvas = canvasManager.canvas;

			// Screen Space Overlay canvases need a null camera for the screen-to-local conversion.
			Camera eventCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(root, eventData.position, eventCamera, out Vector2 localPoint);

			float rootPivotX = root.pivot.x;

			// The local point is relative to the root's pivot; adding width × pivot measures it
			// from the left edge instead. Example: width 1600, pivot 0.5 and local x -200 give
			// 600.
			return localPoint.x + root.rect.width * rootPivotX;
		}

		float GetSeparatorXFromLeft()
		{
			RectTransform thisRect = transform as RectTransform;

			Vector3 separatorPositionInRootSpace = root.InverseTransformPoint(thisRect.position);

			float rootPivotX = root.pivot.x;
			float separatorPivotX = 0.5f;

			// Takes the handle's pivot position in root space, shifts it to the root's left-edge
			// origin, then adds half the handle's own width.
			float separatorX = separatorPositionInRootSpace.x + root.rect.width * rootPivotX + thisRect.rect.width * separatorPivotX;

			return separatorX;
		}
	}
}
