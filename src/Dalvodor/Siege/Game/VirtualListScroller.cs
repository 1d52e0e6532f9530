using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A vertical list whose rows exist only while they meet the viewport. A row that leaves is set up, still on,
	/// for a coming row of its prefab index, or else goes inactive into that index's pool; a coming row that no
	/// leaving row takes is taken from the pool or made from the prefab.
	/// The content's y grows as the list scrolls down.
	/// </summary>
	public class VirtualListScroller : MonoBehaviour
	{
		public ScrollRect scrollRect;

		/// <summary>By VirtualEntryData.UiPrefabIndex.</summary>
		public VirtualListEntry[] entryPrefabs;

		public float entrySpacing;

		public float defaultEntryHeight;

		protected List<VirtualEntryData> entryData = new List<VirtualEntryData>();

		protected List<VirtualListEntry> entryUIs = new List<VirtualListEntry>();

		/// <summary>One pool of inactive rows per prefab index.</summary>
		protected List<List<VirtualListEntry>> disabledPrefabs;

		/// <summary>While set, scrolling is not followed.</summary>
		protected bool disableOnScroll;

		void Awake()
		{
			disabledPrefabs = new List<List<VirtualListEntry>>();
			foreach (VirtualListEntry prefab in entryPrefabs)
			{
				disabledPrefabs.Add(new List<VirtualListEntry>());
			}
		}

		void LateUpdate()
		{
			if (!disableOnScroll)
			{
				UpdateVisibleEntries();
			}
		}

		/// <summary>Shows the given list, which becomes the list's own data.</summary>
		public void Initialize(List<VirtualEntryData> data)
		{
			entryData = data;
			ForceDisplayRefresh();
		}

		public void AddData(VirtualEntryData entry, bool atStart)
		{
			if (atStart)
			{
				entryData.Insert(0, entry);
			}
			else
			{
				entryData.Add(entry);
			}
			ForceDisplayRefresh();
		}

		/// <summary>Shows the given data, or none, in place of the list's own.</summary>
		public void ClearContents(List<VirtualEntryData> data = null)
		{
			entryData = data ?? new List<VirtualEntryData>();
			ForceDisplayRefresh();
		}

		/// <summary>Puts the content at the bottom at once; with refreshAll every row is placed anew.</summary>
		public void ScrollToBottom(bool refreshAll)
		{
			float contentHeight = CalculateContentHeight();
			scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, contentHeight);
			float y = Mathf.Max(contentHeight - scrollRect.viewport.rect.height, 0f);
			scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, y);
			if (refreshAll)
			{
				ForceDisplayRefresh();
			}
			else
			{
				UpdateVisibleEntries();
			}
		}

		/// <summary>Sets the content height and sets every visible row up anew.</summary>
		public void ForceDisplayRefresh()
		{
			scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, CalculateContentHeight());
			UpdateVisibleEntries(true);
		}

		public float CalculateContentHeight()
		{
			float height = 0f;
			foreach (VirtualEntryData entry in entryData)
			{
				height += entry.EntryHeight + entrySpacing;
			}
			return Mathf.Max(height - entrySpacing, 0f);
		}

		private void UpdateVisibleEntries(bool setupAll = false)
		{
			float top = scrollRect.content.anchoredPosition.y;
			float bottom = top + scrollRect.viewport.rect.height;
			var places = new List<KeyValuePair<VirtualEntryData, float>>();
			float y = 0f;
			foreach (VirtualEntryData entry in entryData)
			{
				if (y + entry.EntryHeight >= top && y <= bottom)
				{
					places.Add(new KeyValuePair<VirtualEntryData, float>(entry, y));
				}
				y += entry.EntryHeight + entrySpacing;
			}
			var shown = new Dictionary<VirtualEntryData, VirtualListEntry>();
			var leaving = new List<VirtualListEntry>();
			foreach (VirtualListEntry entryUI in entryUIs)
			{
				if (!setupAll && places.Exists(p => p.Key == entryUI.data) && !shown.ContainsKey(entryUI.data))
				{
					shown[entryUI.data] = entryUI;
				}
				else
				{
					leaving.Add(entryUI);
				}
			}
			entryUIs = new List<VirtualListEntry>();
			foreach (KeyValuePair<VirtualEntryData, float> place in places)
			{
				VirtualListEntry entryUI;
				if (!shown.TryGetValue(place.Key, out entryUI))
				{
					entryUI = leaving.Find(e => e.data.UiPrefabIndex == place.Key.UiPrefabIndex) ?? TakeEntry(place.Key.UiPrefabIndex);
					leaving.Remove(entryUI);
					entryUI.SetupItemData(place.Key);
				}
				entryUI.transform.anchoredPosition = new Vector2(entryUI.transform.anchoredPosition.x, -place.Value);
				entryUI.transform.sizeDelta = new Vector2(entryUI.transform.sizeDelta.x, place.Key.EntryHeight);
				entryUIs.Add(entryUI);
			}
			leaving.ForEach(Pool);
		}

		private VirtualListEntry TakeEntry(int prefabIndex)
		{
			List<VirtualListEntry> pool = disabledPrefabs[prefabIndex];
			VirtualListEntry entryUI;
			if (pool.Count == 0)
			{
				entryUI = Instantiate(entryPrefabs[prefabIndex], scrollRect.content);
			}
			else
			{
				entryUI = pool[pool.Count - 1];
				pool.RemoveAt(pool.Count - 1);
			}
			entryUI.gameObject.SetActive(true);
			return entryUI;
		}

		private void Pool(VirtualListEntry entryUI)
		{
			entryUI.gameObject.SetActive(false);
			disabledPrefabs[entryUI.data.UiPrefabIndex].Add(entryUI);
			entryUI.data = null;
		}
	}
}
