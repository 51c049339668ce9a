/*
 * Builds the save-management screen. It has a header with a name field and save button, a status
 * line, a paged list of saves and a pager. Every action calls SaveManager, and most then call
 * Refresh, which destroys the previous rows and rebuilds the current page from SaveManager.Saves.
 * State that must survive rebuilds lives in fields: pageIndex for the page, renamingSaveId to
 * switch the header button between creating and renaming, and pendingConfirmation to make
 * overwrite and delete need two clicks. Row contents are positioned with anchors by PlaceLeft and
 * PlaceRight rather than by a layout group.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CommandQueue.UI {
  internal class SavesPage {
    private const int SavesPerPage = 5;
    private const float RowHeight = 52;
    private const float FontSize = 20;
    private const float PagerHeight = 52;
    private const float PagerFontSize = 14;

    private const float EditButtonWidth = 110;
    private const float EditButtonSpacing = 12;
    /// <summary>
    /// Width of the three per-row buttons (Overwrite, Rename, Delete): 3 * 110 + 2 * 12 = 354. The
    /// header's save button reuses it so it lines up with that column.
    /// </summary>
    private const float EditGroupWidth = 3 * EditButtonWidth + 2 * EditButtonSpacing;

    // Extra slack between the list's two column groups.
    private const float GroupGap = 36;

    private readonly RectTransform list;
    private readonly TMP_InputField nameInput;
    private readonly TextMeshProUGUI statusLabel;
    private UIFactory.ButtonWrapper saveButton;
    private UIFactory.ButtonWrapper pageIndicator;

    /// <summary>
    /// Static, so the current page is shared by every SavesPage instance and kept when the page is
    /// rebuilt. The pager arrows may push it out of range; Refresh clamps it.
    /// </summary>
    private static int pageIndex;
    // Null while creating a new save; otherwise the save being renamed.
    private string renamingSaveId;

    // Destructive actions ask for a second click. Identifies the pending
    // confirmation as "<verb>:<saveId>".
    private string pendingConfirmation;

    /// <summary>
    /// Everything Refresh created inside the list, kept so the next Refresh can destroy it.
    /// </summary>
    private readonly List<GameObject> rows = new List<GameObject>();

    public SavesPage(RectTransform root) {
      UIFactory.AddVerticalLayout(root, 10).padding = new RectOffset(24, 24, 16, 16);

      RectTransform header = CreateRow(root, "Header");
      nameInput = UIFactory.CreateInputField(
        header, "Save name...", SaveManager.MaxNameLength, FontSize);
      PlaceLeft(nameInput.GetComponent<RectTransform>());
      saveButton = CreateButton(
        header, "Save current queue", HandleSaveClicked);
      PlaceRight(saveButton.rectTransform, EditGroupWidth);

      statusLabel = UIFactory.CreateLabel(root, "", FontSize);
      statusLabel.color = UIFactory.SubtleTextColor;
      UIFactory.Layout(
        statusLabel, preferredHeight: 22);

      list = UIFactory.CreateRect(root, "SaveList");
      // Flexible height lets the list take the vertical space left over, while the pager below
      // keeps its fixed height.
      UIFactory.Layout(list, flexibleHeight: 1);
      UIFactory.AddVerticalLayout(list, 8);

      RectTransform pager = UIFactory.CreateRect(root, "Pager");
      UIFactory.Layout(pager, preferredHeight: PagerHeight, flexibleHeight: 0);
      HorizontalLayoutGroup pagerLayout =
        UIFactory.AddHorizontalLayout(pager, 6);
      pagerLayout.childAlignment = TextAnchor.MiddleCenter;
      pagerLayout.childForceExpandHeight = false;
      // The arrows change pageIndex without a bounds check and rely on Refresh to clamp, so "<" on
      // the first page just redraws page 1.
      PinPagerSize(CreateButton(pager, "<", () => { pageIndex--; Refresh(); }, null, PagerFontSize), 32);
      pageIndicator = CreateButton(pager, null, null, "Page 1/1", PagerFontSize);
      // The indicator is a non-interactive button used only to show text, so it shares the pager
      // buttons' look.
      pageIndicator.hgButton.interactable = false;
      PinPagerSize(pageIndicator, 84);
      PinPagerSize(CreateButton(pager, ">", () => { pageIndex++; Refresh(); }, null, PagerFontSize), 32);

      Refresh();
    }

    // TMP raises a child's minWidth to fit its text; pin it back down.
    private static void PinPagerSize(UIFactory.ButtonWrapper button, float width) {
      // Preferred and minimum width are set to the same value with no flexible space, so the
      // layout can neither grow nor shrink the button.
      LayoutElement element =
        UIFactory.Layout(button.rectTransform, preferredWidth: width, preferredHeight: PagerHeight, flexibleWidth: 0, flexibleHeight: 0);
      element.minWidth = width;
    }

    private static RectTransform CreateRow(Transform parent, string name) {
      RectTransform row = UIFactory.CreateRect(parent, name);
      UIFactory.Layout(row, preferredHeight: RowHeight);
      return row;
    }

    private static UIFactory.ButtonWrapper CreateButton(
      Transform parent,
      string text,
      UnityEngine.Events.UnityAction onClick,
      string rawText = null,
      float fontSize = FontSize) {
      UIFactory.ButtonWrapper button = UIFactory.CreateButton(parent, text, onClick, rawText);
      UIFactory.SetLabelStyle(button, fontSize: fontSize);
      return button;
    }

    /// <summary>
    /// Stretches over the whole row except the right side: the right edge stops EditGroupWidth +
    /// GroupGap = 390 units before the row's right edge, leaving room for the button group.
    /// </summary>
    private static void PlaceLeft(RectTransform transform) {
      transform.anchorMin = new Vector2(0, 0);
      transform.anchorMax = new Vector2(1, 1);
      transform.offsetMin = Vector2.zero;
      transform.offsetMax = new Vector2(-(EditGroupWidth + GroupGap), 0);
    }

    /// <summary>
    /// Anchors to the row's right edge at full height with a fixed width; the pivot is on the
    /// right, so rightOffset moves the element that many units leftward from the edge.
    /// </summary>
    private static void PlaceRight(
      RectTransform transform, float width, float rightOffset = 0) {
      transform.anchorMin = new Vector2(1, 0);
      transform.anchorMax = new Vector2(1, 1);
      transform.pivot = new Vector2(1, 0.5f);
      transform.sizeDelta = new Vector2(width, 0);
      transform.anchoredPosition = new Vector2(-rightOffset, 0);
    }

    /// <summary>
    /// In rename mode, applies the name to the saved id and leaves rename mode. Otherwise it
    /// creates a new save and goes back to the first page. Either way the field is cleared and
    /// Refresh updates the list and the button label.
    /// </summary>
    private void HandleSaveClicked() {
      if (renamingSaveId != null) {
        SaveManager.RenameSave(renamingSaveId, nameInput.text);
        SetStatus("Renamed save.");
        renamingSaveId = null;
      } else {
        SaveManager.SavedQueue save = SaveManager.CreateSave(nameInput.text);
        pageIndex = 0;
        SetStatus($"Saved '{save.name}' ({save.ItemCount} items).");
      }
      nameInput.text = "";
      Refresh();
    }

    private void SetStatus(string text) {
      statusLabel.text = text;
    }

    public void Refresh() {
      foreach (GameObject row in rows) {
        // Object.Destroy only takes effect at the end of the frame, so the row is detached first
        // to drop it out of the list's layout before the new rows are added.
        row.transform.SetParent(null, false);
        Object.Destroy(row);
      }
      rows.Clear();

      IReadOnlyList<SaveManager.SavedQueue> saves = SaveManager.Saves;
      // Rounds up, with at least one page: 11 saves gives ceil(2.2) = 3 pages, and 0 saves gives 1
      // so the indicator reads "Page 1/1".
      int pageCount = Mathf.Max(1, Mathf.CeilToInt(saves.Count / (float)SavesPerPage));
      // Brings an out-of-range index back, e.g. after deleting the only save on page 3 when 11
      // saves become 10, pageCount drops to 2 and the index to 1.
      pageIndex = Mathf.Clamp(pageIndex, 0, pageCount - 1);
      pageIndicator.rawText = $"Page {pageIndex + 1}/{pageCount}";

      saveButton.text = renamingSaveId == null ? "Save current queue" : "Apply rename";

      // The placeholder label goes into rows like a real row, so the next Refresh removes it.
      if (saves.Count == 0) {
        TextMeshProUGUI empty = UIFactory.CreateLabel(
          list, "No saves yet. Type a name and press Save.", FontSize, TextAlignmentOptions.Center);
        empty.color = UIFactory.SubtleTextColor;
        UIFactory.Layout(empty, preferredHeight: RowHeight);
        rows.Add(empty.gameObject);
        return;
      }

      IEnumerable<SaveManager.SavedQueue> page =
        saves.Skip(pageIndex * SavesPerPage).Take(SavesPerPage).ToList();
      foreach (SaveManager.SavedQueue save in page) {
        rows.Add(CreateSaveRow(save));
      }
    }

    private GameObject CreateSaveRow(SaveManager.SavedQueue save) {
      // Copied into a local so each row's click handlers refer to this row's save id.
      string saveId = save.id;
      RectTransform row = CreateRow(list, "SaveRow");

      UIFactory.ButtonWrapper load = CreateButton(
        row, null, () => {
          SaveManager.LoadResult result = SaveManager.LoadSave(saveId);
          // With, say, 8 loaded and 2 unknown, the status reads "Loaded 'name': 8 items. 2 unknown
          // skipped."; zero counts add nothing.
          string text = $"Loaded '{save.name}': {result.loadedItems} items.";
          if (result.unknownItems > 0) {
            text += $" {result.unknownItems} unknown skipped.";
          }
          if (result.disabledTierItems > 0) {
            text += $" {result.disabledTierItems} in disabled tiers skipped.";
          }
          SetStatus(text);
        },
        $"{save.name} ({save.ItemCount} items)");
      PlaceLeft(load.rectTransform);
      UIFactory.SetTooltip(
        load.gameObject, save.name, "Replace the current queue with this save.");

      // Group layout order is descending, leftmost column first.
      float Offset(int index) {
        // Distance from the row's right edge: index 0 gives 2 * 122 = 244, index 1 gives 122,
        // index 2 gives 0, so Delete sits flush right and Overwrite is leftmost.
        return (2 - index) * (EditButtonWidth + EditButtonSpacing);
      }
      UIFactory.ButtonWrapper overwrite = CreateConfirmedButton(
        row, $"overwrite:{saveId}", "Overwrite", () => {
          SaveManager.OverwriteSave(saveId);
          SetStatus($"Overwrote '{save.name}' with the current queue.");
        });
      PlaceRight(overwrite.rectTransform, EditButtonWidth, Offset(0));

      UIFactory.ButtonWrapper rename = CreateButton(
        row, renamingSaveId == saveId ? "Cancel" : "Rename", () => {
          if (renamingSaveId == saveId) {
            renamingSaveId = null;
            nameInput.text = "";
          } else {
            renamingSaveId = saveId;
            nameInput.text = save.name;
            nameInput.Select();
            nameInput.ActivateInputField();
          }
          // Rebuilds so both the header button and this row's label show the new mode.
          Refresh();
        });
      PlaceRight(rename.rectTransform, EditButtonWidth, Offset(1));

      UIFactory.ButtonWrapper delete = CreateConfirmedButton(
        row, $"delete:{saveId}", "Delete", () => {
          SaveManager.DeleteSave(saveId);
          SetStatus($"Deleted '{save.name}'.");
          // Leaves rename mode if the deleted save was the one being renamed, so the header no
          // longer targets its id.
          if (renamingSaveId == saveId) {
            renamingSaveId = null;
          }
        });
      PlaceRight(delete.rectTransform, EditButtonWidth, Offset(2));

      return row.gameObject;
    }

    /// <summary>
    /// The first click only records confirmationKey, and the rebuild shows that button as a marked
    /// "Confirm?". A second click on the same key runs the action. Because a single field holds the
    /// key, a click on any other confirmed button replaces the pending one, so at most one
    /// confirmation waits at a time. The verb in the key keeps Overwrite and Delete on the same
    /// save apart.
    /// </summary>
    private UIFactory.ButtonWrapper CreateConfirmedButton(
      Transform row, string confirmationKey, string label, System.Action action) {
      bool confirming = pendingConfirmation == confirmationKey;
      UIFactory.ButtonWrapper button = CreateButton(
        row, confirming ? "Confirm?" : label, () => {
          if (pendingConfirmation == confirmationKey) {
            action();
            pendingConfirmation = null;
          } else {
            pendingConfirmation = confirmationKey;
          }
          // Rebuilds on both clicks: after the first to show "Confirm?", after the second to show
          // the changed list and clear the marking.
          Refresh();
        });
      if (confirming) {
        UIFactory.MarkButton(button, true);
      }
      return button;
    }
  }
}
