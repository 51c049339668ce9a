using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CommandQueue.UI
{
    /// <summary>
    /// The tier's queue in order, as item icons with their counts, each as high as this display. A click on
    /// an icon takes one from its entry.
    /// </summary>
    internal class QueueDisplay : MonoBehaviour
    {
        public GameObject itemIconPrefab;
        public ItemTier tier;

        private readonly List<GameObject> icons = new List<GameObject>();

        private void OnEnable()
        {
            QueueManager.OnQueueChanged += HandleQueueChanged;
            Rebuild();
        }

        private void OnDisable()
        {
            QueueManager.OnQueueChanged -= HandleQueueChanged;
        }

        private void HandleQueueChanged(QueueManager.QueueChange _, ItemTier changedTier, int __)
        {
            if (changedTier == tier)
            {
                Rebuild();
            }
        }

        private void Rebuild()
        {
            foreach (GameObject icon in icons)
            {
                // Destroy takes effect at the end of the frame; detaching now keeps the old icons out of
                // the row until then.
                icon.transform.SetParent(null, false);
                Destroy(icon);
            }
            icons.Clear();

            if (!QueueManager.mainQueues.TryGetValue(tier, out List<QueueManager.QueueEntry> queue))
            {
                return;
            }
            Rect area = ((RectTransform)transform).rect;
            for (int i = 0; i < queue.Count; i++)
            {
                GameObject iconObject = Instantiate(itemIconPrefab, transform, false);
                ItemIcon icon = iconObject.GetComponent<ItemIcon>();
                icon.SetItemIndex(PickupCatalog.GetPickupDef(queue[i].pickupIndex).itemIndex, queue[i].count);
                UIFactory.FitItemIcon(icon, area.height);
                // FitItemIcon centres the icon; the icons are laid out from the left edge.
                ((RectTransform)iconObject.transform).anchoredPosition += new Vector2(area.height * (i + 0.5f) - area.width / 2f, 0f);
                int index = i;
                iconObject.AddComponent<ClickHandler>().onClick = () => QueueManager.Remove(tier, index);
                icons.Add(iconObject);
            }
        }

        private class ClickHandler : MonoBehaviour, IPointerClickHandler
        {
            public Action onClick;

            public void OnPointerClick(PointerEventData eventData) => onClick();
        }
    }
}
