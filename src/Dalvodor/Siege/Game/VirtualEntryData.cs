namespace Dalvodor.Siege.Game
{
	/// <summary>One row's data in a VirtualListScroller; UiPrefabIndex picks the row prefab.</summary>
	public class VirtualEntryData
	{
		public float EntryHeight;

		public int UiPrefabIndex;

		public bool enabled = true;
	}
}
