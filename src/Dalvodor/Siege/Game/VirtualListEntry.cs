using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>A row of a VirtualListScroller, filled from its data each time it is placed.</summary>
	public class VirtualListEntry : MonoBehaviour
	{
		public VirtualEntryData data;

		public virtual void SetupItemData(VirtualEntryData data)
		{
			this.data = data;
		}
	}
}
