/*
 * Shows an icon, to the right of the HUD's item bar, for the first entry of each non-empty main
 * queue. Queue changes only mark the row dirty. LateUpdate rebuilds the whole row at most once a
 * frame, and only once hud and its bar exist. The row is destroyed along with the component.
 */
using System.Collections.Generic;
using CommandQueue.UI;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace CommandQueue.Features
{
    /// <summary>
    /// Beside the HUD's item bar, the item that each non-empty queue picks next.
    /// </summary>
    internal class QueuePreviewHost : MonoBehaviour
    {
        public HUD hud;

        private RectTransform preview;
        private bool dirty;

        private void OnEnable()
        {
            QueueManager.OnQueueChanged += HandleQueueChanged;
            // Set on enable so that the first LateUpdate afterwards builds the row, which also
            // catches changes made while the component was disabled.
            dirty = true;
        }

        private void OnDisable()
        {
            QueueManager.OnQueueChanged -= HandleQueueChanged;
        }

        private void OnDestroy()
        {
            if (preview)
            {
                Destroy(preview.gameObject);
            }
        }

        private void HandleQueueChanged(QueueManager.QueueChange _, ItemTier __, int ___) => dirty = true;

        // hud is set after the component wakes, so the preview is built here rather than in OnEnable.
        private void LateUpdate()
        {
            // dirty stays set while the HUD or its bar is missing, so the build is retried every
            // frame until both exist.
            if (!dirty || !hud || !hud.itemInventoryDisplay)
            {
                return;
            }
            dirty = false;
            if (preview)
            {
                // Destroy only takes effect at the end of the frame, so the old row is detached
                // first and leaves the bar at once.
                preview.SetParent(null, false);
                Destroy(preview.gameObject);
            }

            var heads = new List<PickupIndex>();
            foreach (KeyValuePair<ItemTier, List<QueueManager.QueueEntry>> pair in QueueManager.mainQueues)
            {
                if (pair.Value.Count > 0)
                {
                    heads.Add(pair.Value[0].pickupIndex);
                }
            }

            // Anchored to the bar's right edge, outside the bar's own layout.
            preview = UIFactory.CreateRect(hud.itemInventoryDisplay.transform, "CommandQueuePreview");
            preview.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            preview.anchorMin = new Vector2(1f, 0f);
            preview.anchorMax = new Vector2(1f, 1f);
            preview.pivot = new Vector2(0f, 0.5f);
            float size = ((RectTransform)hud.itemInventoryDisplay.transform).rect.height;
            // Icons are squares as tall as the bar: a 64-high bar and 3 heads give a row 192 wide,
            // starting 10 right of the bar's edge.
            preview.sizeDelta = new Vector2(size * heads.Count, 0f);
            preview.anchoredPosition = new Vector2(10f, 0f);
            for (int i = 0; i < heads.Count; i++)
            {
                GameObject iconObject = Instantiate(hud.itemInventoryDisplay.itemIconPrefab, preview, false);
                ItemIcon icon = iconObject.GetComponent<ItemIcon>();
                icon.SetItemIndex(PickupCatalog.GetPickupDef(heads[i]).itemIndex, 1);
                UIFactory.FitItemIcon(icon, size);
                ((RectTransform)iconObject.transform).anchoredPosition += new Vector2(size * (i + 0.5f - heads.Count / 2f), 0f);
            }
        }
    }
}
