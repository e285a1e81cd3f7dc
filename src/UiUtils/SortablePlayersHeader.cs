/*
 * Builds a header row of clickable column titles at runtime and places it just above a player
 * list. It copies the row template's spacing and per-cell widths so the titles line up with the
 * cells. Create makes one title cell per child of the row template. Each Column whose template is
 * that child gets a button, a title text and a sort arrow. Each such column registers a refresh
 * closure and a click handler; both share one PlayerListSort. LateUpdate then aligns the header
 * padding with the list viewport and widens each button's clickable surface to the midpoints
 * between neighbouring titles.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Tools.UiTool;

namespace UiUtils
{
	public sealed class SortablePlayersHeader : MonoBehaviour
	{
		/// <summary>
		/// Links one cell of the row template, matched by its transform, to a title and a sort key.
		/// </summary>
		public readonly struct Column
		{
			public readonly TMP_Text Template;
			public readonly string Title;
			public readonly PlayerListColumn SortColumn;

			public Column(TMP_Text template, string title, PlayerListColumn sortColumn)
			{
				Template = template;
				Title = title;
				SortColumn = sortColumn;
			}
		}

		/// <summary>
		/// Holds one closure per sortable column; RefreshLabels runs them all so that every title
		/// and arrow reflects the current sort.
		/// </summary>
		readonly List<Action> refreshLabels = new List<Action>();
		/// <summary>
		/// Pairs each sortable title cell with its background image; LateUpdate stretches the image
		/// beyond the cell's bounds.
		/// </summary>
		readonly List<(RectTransform content, RectTransform surface)> buttonSurfaces = new List<(RectTransform, RectTransform)>();
		/// <summary>
		/// A reused buffer for GetWorldCorners, so LateUpdate does not allocate every frame.
		/// </summary>
		readonly Vector3[] corners = new Vector3[4];
		RectTransform viewport;
		HorizontalLayoutGroup layout;

		public static SortablePlayersHeader Create(RectTransform list, Transform rowTemplate, PlayerListSort sort, int itemHeight, Action sortChanged, params Column[] columns)
		{
			GameObject headerGameObject = new GameObject("SortableColumnTitles", typeof(RectTransform), typeof(LayoutElement), typeof(HorizontalLayoutGroup), typeof(Image), typeof(SortablePlayersHeader));
			headerGameObject.layer = list.gameObject.layer;
			headerGameObject.transform.SetParent(list.parent, false);
			// Taking the list's current sibling index under the same parent inserts the header
			// directly before the list.
			headerGameObject.transform.SetSiblingIndex(list.GetSiblingIndex());
			SortablePlayersHeader header = headerGameObject.GetComponent<SortablePlayersHeader>();
			// This viewport drives the padding in LateUpdate; inactive children are searched too.
			header.viewport = list.GetComponentInChildren<ScrollRect>(true).viewport;

			Image background = headerGameObject.GetComponent<Image>();
			background.color = new Color(0, 0, 0, 0.08f);
			// The background does not catch raycasts, so clicks reach the title buttons.
			background.raycastTarget = false;
			LayoutElement headerLayout = headerGameObject.GetComponent<LayoutElement>();
			// The header has a fixed height equal to one list item.
			headerLayout.minHeight = headerLayout.preferredHeight = itemHeight;
			headerLayout.flexibleHeight = 0;

			header.layout = headerGameObject.GetComponent<HorizontalLayoutGroup>();

			HorizontalLayoutGroup rowLayout = rowTemplate.GetComponent<HorizontalLayoutGroup>();

			header.layout.spacing = rowLayout.spacing;
			header.layout.childAlignment = rowLayout.childAlignment;
			header.layout.childControlWidth = header.layout.childControlHeight = true;
			header.layout.childForceExpandWidth = false;
			header.layout.childForceExpandHeight = true;
			header.layout.padding = new RectOffset(5, 5, 0, 0);
			Sprite ascendingIcon = Resources.Load<Sprite>(GetIconFilepath("dg_shrink_icon"));
			Sprite descendingIcon = Resources.Load<Sprite>(GetIconFilepath("dg_expand_icon"));

			// Walks the direct children of the row template in order. Every child gets a title
			// cell, even when no Column matches, so the columns stay aligned with the row cells.
			foreach (Transform separator in rowTemplate)
			{
				GameObject columnGameObject = new GameObject(separator.name + "Title", typeof(RectTransform), typeof(LayoutElement));
				columnGameObject.layer = headerGameObject.layer;
				columnGameObject.transform.SetParent(headerGameObject.transform, false);

				LayoutElement rowLayoutElement = separator.GetComponent<LayoutElement>();
				LayoutElement columnLayoutElement = columnGameObject.GetComponent<LayoutElement>();

				// A template cell without a LayoutElement leaves the title cell at the default
				// layout values.
				if (rowLayoutElement != null)
				{
					columnLayoutElement.minWidth = rowLayoutElement.minWidth;
					columnLayoutElement.preferredWidth = rowLayoutElement.preferredWidth;
					columnLayoutElement.flexibleWidth = rowLayoutElement.flexibleWidth;
				}

				foreach (Column column in columns)
				{
					// Only Columns whose Template is this child get a button; the other cells
					// remain empty spacers.
					if (column.Template.transform != separator) continue;

					GameObject buttonBackground = new GameObject("ButtonBackground", typeof(RectTransform), typeof(Image), typeof(LayoutElement)) { layer = headerGameObject.layer };
					RectTransform buttonBackgroundRect = (RectTransform)buttonBackground.transform;
					buttonBackgroundRect.SetParent(columnGameObject.transform, false);
					buttonBackgroundRect.anchorMin = Vector2.zero;
					buttonBackgroundRect.anchorMax = Vector2.one;
					// The image stretches over its cell. Because it ignores layout, the
					// HorizontalLayoutGroup added below does not place it, and LateUpdate can move
					// its offsets freely.
					buttonBackgroundRect.offsetMin = buttonBackgroundRect.offsetMax = Vector2.zero;

					buttonBackground.GetComponent<LayoutElement>().ignoreLayout = true;
					Image buttonBackgroundImage = buttonBackground.GetComponent<Image>();
					buttonBackgroundImage.color = Color.white;
					header.buttonSurfaces.Add(((RectTransform)columnGameObject.transform, buttonBackgroundRect));

					Button button = columnGameObject.AddComponent<Button>();
					button.targetGraphic = buttonBackgroundImage;
					ColorBlock buttonColors = button.colors;
					// Invisible at rest and when selected; only hover and press show a white tint.
					buttonColors.normalColor = buttonColors.selectedColor = new Color(1, 1, 1, 0);
					buttonColors.highlightedColor = new Color(1, 1, 1, 0.18f);
					buttonColors.pressedColor = Tools.PlatformTool.IsMobile ? Colors.WhiteButtonPressedColor : new Color(1, 1, 1, 0.32f);
					button.colors = buttonColors;
					Navigation buttonColorsNavigation = button.navigation;
					// Navigation is disabled, so keyboard or gamepad navigation skips these
					// buttons.
					buttonColorsNavigation.mode = Navigation.Mode.None;
					button.navigation = buttonColorsNavigation;

					HorizontalLayoutGroup buttonContentLayout = columnGameObject.AddComponent<HorizontalLayoutGroup>();
					HorizontalAlignmentOptions columnAlignment = column.Template.horizontalAlignment;
					// Right alignment maps to MiddleRight, Center to MiddleCenter, and every other
					// alignment to MiddleLeft.
					buttonContentLayout.childAlignment = columnAlignment == HorizontalAlignmentOptions.Right ? TextAnchor.MiddleRight :
																										columnAlignment == HorizontalAlignmentOptions.Center ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
					buttonContentLayout.padding = new RectOffset(2, 2, 0, 0);
					buttonContentLayout.spacing = 6;
					buttonContentLayout.childControlWidth = buttonContentLayout.childControlHeight = true;
					buttonContentLayout.childForceExpandWidth = buttonContentLayout.childForceExpandHeight = false;

					GameObject titleGameObject = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI)) { layer = headerGameObject.layer };
					titleGameObject.transform.SetParent(columnGameObject.transform, false);
					TextMeshProUGUI title = titleGameObject.GetComponent<TextMeshProUGUI>();
					title.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
					title.fontSize = 24;
					// Auto sizing lets long titles shrink from 24 down to 20 instead of wrapping,
					// since wrapping is turned off below.
					title.enableAutoSizing = true;
					title.fontSizeMin = 20;
					title.fontSizeMax = 24;
					title.alignment = column.Template.alignment;
					title.color = Colors.DefaultTextColor;
					title.raycastTarget = false;
					title.textWrappingMode = TextWrappingModes.NoWrap;

					Image sortIndicator = CreateSortIndicator(columnGameObject.transform);
					// The closure reads sort when it runs, not when it is created. Only the
					// selected column shows its arrow, using the expand icon when descending and
					// the shrink icon when ascending.
					header.refreshLabels.Add(() =>
					{
						bool isSelected = sort.Column == column.SortColumn;
						title.text = column.Title;
						sortIndicator.gameObject.SetActive(isSelected);
						sortIndicator.sprite = sort.Descending ? descendingIcon : ascendingIcon;
					});

					// The order is: update the sort, refresh every label, then notify the caller,
					// which can rely on the new sort state.
					button.onClick.AddListener(() =>
					{
						sort.Select(column.SortColumn);
						header.RefreshLabels();
						sortChanged();
					});
				}
			}

			// Sets the initial titles and arrows before the header is returned.
			header.RefreshLabels();

			return header;
		}

		void RefreshLabels()
		{
			foreach (Action refreshLabel in refreshLabels)
				refreshLabel();
		}

		static Image CreateSortIndicator(Transform parent)
		{
			GameObject indicatorGameObject = new GameObject("SortDirection", typeof(RectTransform), typeof(Image), typeof(LayoutElement))
			{ layer = parent.gameObject.layer };
			((RectTransform)indicatorGameObject.transform).SetParent(parent, false);
			LayoutElement layout = indicatorGameObject.GetComponent<LayoutElement>();
			// The arrow is fixed at 16x16 and never stretches.
			layout.minWidth = layout.preferredWidth = 16;
			layout.minHeight = layout.preferredHeight = 16;
			layout.flexibleWidth = layout.flexibleHeight = 0;
			Image image = indicatorGameObject.GetComponent<Image>();
			image.color = Colors.DefaultTextColor;
			image.preserveAspect = true;
			image.raycastTarget = false;
			return image;
		}

		void LateUpdate()
		{
			// Alignment is skipped while the list's viewport is hidden.
			if (!viewport.gameObject.activeInHierarchy) return;

			viewport.GetWorldCorners(corners);
			RectTransform rt = (RectTransform)transform;
			// Each padding is the gap between a header edge and the matching viewport edge, plus
			// 5; corners[0] is bottom-left and corners[2] is top-right. Example: a viewport edge
			// 12 units inside the header's left edge gives a left padding of 17.
			int left = Mathf.RoundToInt(rt.InverseTransformPoint(corners[0]).x - rt.rect.xMin) + 5;
			int right = Mathf.RoundToInt(rt.rect.xMax - rt.InverseTransformPoint(corners[2]).x) + 5;


			// Si pas mis à jour, colonnes pas différents (par exemple Nb de cases des lettres)
			if (layout.padding.left != left || layout.padding.right != right)
				layout.padding = new RectOffset(left, right, 0, 0);

			// On veut que les surfaces cliquables des titres se chevauchent à partir de la nouvelle sécurité définie ci-dessus.
			for (int i = 0; i < buttonSurfaces.Count; i++)
			{
				(RectTransform contentLeg, RectTransform surface) = buttonSurfaces[i];
				// The title cell's left and right edges in the header's local space.
				float contentLeft = contentLeg.localPosition.x + contentLeg.rect.xMin;
				float contentRight = contentLeg.localPosition.x + contentLeg.rect.xMax;
				RectTransform previousContent = i > 0 ? buttonSurfaces[i - 1].content : null;
				RectTransform nextContent = i + 1 < buttonSurfaces.Count ? buttonSurfaces[i + 1].content : null;
				// The surface reaches halfway to the previous title; the first one reaches the
				// header's left edge. Example: previous title ends at 100 and this one starts at
				// 120, so the surface starts at 110.
				float newLeft = previousContent == null ? rt.rect.xMin : (previousContent.localPosition.x + previousContent.rect.xMax + contentLeft) / 2;
				float newRight = nextContent == null ? rt.rect.xMax : (contentRight + nextContent.localPosition.x + nextContent.rect.xMin) / 2;
				// The offsets are relative to the stretched anchors, so in the example offsetMin.x
				// is -10, extending the surface outward.
				surface.offsetMin = new Vector2(newLeft - contentLeft, 0);
				surface.offsetMax = new Vector2(newRight - contentRight, 0);
			}
		}
	}
}
