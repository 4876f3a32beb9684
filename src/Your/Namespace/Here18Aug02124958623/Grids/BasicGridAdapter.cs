using System.Collections;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomAdapters.GridView;
using Com.TheFallenGames.OSA.DataHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Your.Namespace.Here18Aug02124958623.Grids
{
	/// <summary>
	/// Grid whose items live in Data. UpdateCellViewsHolder binds nothing, so every cell shows its
	/// prefab unchanged.
	/// </summary>
	public class BasicGridAdapter : GridAdapter<GridParams, MyGridItemViewsHolder>
	{

        // Helper that stores the data and notifies the adapter when items are changed, removed or inserted.
        // You can extend the functionality by inheriting from BaseItemsSource (found in Assets/OSA/DataHelpers) or
        // by simply creating a class that wraps a collection. Example: ItemsSource<T> : IList<T>, BaseItemsSource
        // This has to be perfectly decoupled from the UI.
        public SimpleDataHelper<MyGridItemModel> Data { get; private set; }


        #region GridAdapter implementation

        protected override void Start()
        {
            // Data is null until Start runs, so the public helpers below throw
            // NullReferenceException if called earlier.
            Data = new SimpleDataHelper<MyGridItemModel>(this, true);

            base.Start();
        }

        #endregion


        #region Callbacks from GridAdapter

        // This is called anytime a previously invisible item become visible, or after it's created, or when anything that requires a refresh happens
        // Here you bind the data from the model to the item's views
        // *For the method's full description check the base implementation
        protected override void UpdateCellViewsHolder(MyGridItemViewsHolder newOrRecycled)
        {
            
        }

        #endregion


        #region Public helpers

        public void AddItemsAt(int index, IList<MyGridItemModel> items)
        {
            // InsertRange throws ArgumentOutOfRangeException when the index is outside 0..Count.
            // The list is then unchanged and no notification is sent.
            Data.List.InsertRange(index, items);

            // Because the list was changed externally, we have to notify the helper.
            Data.NotifyListChangedExternally();
        }

        public void RemoveItemsFrom(int index, int count)
        {
            // RemoveRange throws when index plus count exceeds Count, leaving the list unchanged
            // and the helper not notified.
            Data.List.RemoveRange(index, count);

            // Because the list was changed externally, we have to notify the helper
            Data.NotifyListChangedExternally();
        }

        public void SetItems(IList<MyGridItemModel> items)
        {
            // Because the list's reference changed, we must reset the helper.
            Data.ResetItems(items);
        }
        #endregion


        #region Data retrieval simulation

        void RetrieveDataAndUpdate(int count)
        {
            StartCoroutine(FetchMoreItemsFromDataSourceAndUpdate(count));
        }


        // For the sake of the example, generate some dummy models
        IEnumerator FetchMoreItemsFromDataSourceAndUpdate(int count)
        {
            // After a 0.5 s wait, it appends count entries that are all null. A count of 0 appends
            // nothing, and a negative count throws OverflowException at the array allocation.
            yield return new WaitForSeconds(.5f);// Wait some time before fetching
            var newItems = new MyGridItemModel[count];

            OnDataRetrieved(newItems);
        }


        // Add the received items and notify the helper
        void OnDataRetrieved(MyGridItemModel[] newItems)
        {
            Data.List.AddRange(newItems);
            Data.NotifyListChangedExternally(false);
        }
        #endregion
    }

	// This defines the data set used in the "model"
	public class MyGridItemModel
	{

	}
}
