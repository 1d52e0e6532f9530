using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
	public static class UIStringUtils
	{
		/// <summary>
		/// Days, hours and minutes (and seconds when asked), such as "1h 5m 30s"; the short form keeps the two
		/// largest non-zero units. A negative span counts as zero.
		/// </summary>
		public static string TimeStringForSeconds(TimeSpan time, bool showSeconds = false, bool shortFormat = false)
		{
			if (time < TimeSpan.Zero)
			{
				time = TimeSpan.Zero;
			}
			var parts = new List<string>();
			if (time.Days > 0)
			{
				parts.Add(time.Days + "d");
			}
			if (time.Hours > 0)
			{
				parts.Add(time.Hours + "h");
			}
			if (time.Minutes > 0)
			{
				parts.Add(time.Minutes + "m");
			}
			if (showSeconds && time.Seconds > 0)
			{
				parts.Add(time.Seconds + "s");
			}
			if (parts.Count == 0)
			{
				return showSeconds ? "0s" : "0m";
			}
			return string.Join(" ", shortFormat ? parts.Take(2) : parts);
		}

		/// <summary>How long ago, such as "5m ago", for the feed's rows.</summary>
		public static string TimeAgo(DateTime timestamp)
		{
			return string.Format(ScriptLocalization.Get("TimeAgo"), TimeStringForSeconds(GameMaster.instance.ClientTimeUTC() - timestamp, false, true));
		}
	}
}
