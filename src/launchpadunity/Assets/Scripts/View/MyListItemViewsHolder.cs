using Com.TheFallenGames.OSA.Core;
using UnityEngine;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;

namespace launchpadunity.Assets.Scripts.View
{
	// This class describes the views of a list item
	public class MyListItemViewsHolder : BaseItemViewsHolder
	{
		public AudioPlayerScript audioPlayer;

		/// <summary>
		/// This is where you have to fetch references to your views, using <see cref="BaseItemViewsHolder.root"/> 
		/// You're guaranteed that the root field is already populated when this is called 
		/// </summary>
		public override void CollectViews()
		{
			base.CollectViews();

			// The item prefab needs a child named APListPref with an AudioPlayerScript. Find
			// returns null otherwise, and GetComponent then throws.
			audioPlayer = root.Find("APListPref").GetComponent<AudioPlayerScript>();
		}
	}
}
