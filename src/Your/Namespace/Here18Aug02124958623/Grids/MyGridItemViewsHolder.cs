using Com.TheFallenGames.OSA.CustomAdapters.GridView;

namespace Your.Namespace.Here18Aug02124958623.Grids
{
	// This class's only purpose is to directly get each desired View component from an item prefab's root, eliminating the need of calling GetComponent<SomeType>() at runtime, every time.
	// Make MonoBehaviours/Components bindings here and set your models accordingly, done & ready to go :)
	public class MyGridItemViewsHolder : CellViewsHolder
	{
		// Retrieve the views from the UI GameObject's components

		// For a check on how the root and views are automatically found and bound, eliminating the need for setting them in the Inspector, check out CollectViews() in the base class, CellViewsHolder.cs

		public override void CollectViews()
		{
			// Keep the base call. This holder collects no views of its own, which matches the
			// adapter binding nothing per cell.
			base.CollectViews();
		}
	}
}
