using UnityEngine;

namespace launchpadunity.Assets.Scripts.View
{
	// This class describes a list item, nothing more than a simple model
	public class MyListItemModel
	{
		public string filename;
		public string trackName;
		/// <summary>
		/// Kept as the display string passed to PrintTrackInfo.
		/// </summary>
		public string duration;
	}
}
