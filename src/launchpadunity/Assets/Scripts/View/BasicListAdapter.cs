using UnityEngine;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using FlurrySDK;

namespace launchpadunity.Assets.Scripts.View
{
    /// <summary>
    /// Lists recorded tracks from persistentDataPath/records and shows the empty-list text when
    /// there are none.
    /// </summary>
    public class BasicListAdapter : OSA<BaseParamsWithPrefab, MyListItemViewsHolder>
    {
        // Helper that keeps track of the items
        public SimpleDataHelper<MyListItemModel> Data { get; private set; }
        public GameObject NoTracksRecordedTextGO;

        // Called by the Unity engine when the script is initialized. For general rules about when this is called for any MonoBehaviour,
        // see http://docs.unity3d.com/ScriptReference/MonoBehaviour.html
        protected override void Start()
        {
            Data = new SimpleDataHelper<MyListItemModel>(this, true);

            // Call this AFTER the data helpers have been initialized; Calling it BEFORE WOULD RESULT IN NullReferenceException!
            // See http://docs.unity3d.com/ScriptReference/MonoBehaviour-initialization.html for the order of initialization of the MonoBehaviours' callbacks,
            // and also see https://docs.unity3d.com/Manual/ExecutionOrder.html for more details on execution order of MonoBehaviours
            base.Start();
            // The records folder must exist, because DirectoryInfo.GetFiles throws if it is
            // missing.
            var directory = Path.Combine(Application.persistentDataPath, "records");
            var info = new DirectoryInfo(directory);
            var files = info.GetFiles();
          
            foreach (var item in files)
            {
                var model = new MyListItemModel();
                model.filename = item.FullName;
           

                // The model above is only used for its file name; nothing here inserts it into
                // Data.
                AudioPlayerScript aps = new AudioPlayerScript();
                aps.LoadTrackInfoToList(this, model.filename);

            }
            // Based on the file count, not on loaded items, so the text is hidden even before any
            // track info arrives.
            if (files.Length == 0) {
                NoTracksRecordedTextGO.SetActive(true);
            } else {
                NoTracksRecordedTextGO.SetActive(false);
            }
        }

        public void DeleteItem() {
        }
        /// <summary>
        /// <para>Being the second step in the class' lifecycle, this method is called as a result of the <see cref="OSA.Rebuild"/> call</para>
        /// <para>This is where we create view holders and we update them immediately, so we can compute their sizes before we populate the whole viewport in <see cref="OSA.CollectItemsSizes"/>.
        /// If this method is omitted, the content will still be resized automatically when we start collecting items' sizes, and nothing will be loaded.</para>
        /// <para>This method is NOT called evey time the framework needs a view holder. Inside the implementation you need to initialize a new views holder,
        /// which just holds references to the views found in the item's prefab (created through Instantiate), and (if not supplied with an initial view holder instance) call <see cref="OSA.UpdateViewsHolder(BaseItemViewsHolder)"/></para>
        /// </summary>
        /// <param name="itemIndex"></param>

        protected override MyListItemViewsHolder CreateViewsHolder(int itemIndex)
        {
            var instance = new MyListItemViewsHolder();
            instance.Init(_Params.itemPrefab, itemIndex, true, true);
            return instance;
        }

        /// <summary>
        /// <para>This is where you update the monobehaviour's data as views get recycled.</para>
        /// <para>This is called right before the views are layouted, so the sizes are already known.</para>
        /// <para>As everything in the plugin, the indexes are not dependent on Unity's hierarchy.
        /// This means you should keep the root GameObject's order same as the one the items have in the adapter,
        /// meaning the first one will have index 0, the second 1 etc. For more info, see <see href="https://github.com/lucasvdnhvd/Optimized-ScrollView-Adapter/wiki/Step-by-step-guide-(Basic)#views-management"> the basic steps guide </ see></para>
        /// </summary>
        /// <param name="newOrRecycled"></param>
        protected override void UpdateViewsHolder(MyListItemViewsHolder newOrRecycled)
        {
            // At this point 'DisplayAtIndex' is expected to have been set to a valid index of the model.
            var model = Data[newOrRecycled.ItemIndex];

            newOrRecycled.audioPlayer.PrintTrackInfo(model.trackName, model.duration, model.filename);
            // The id follows the item index, so it shifts when items before it are inserted or
            // removed.
            newOrRecycled.audioPlayer.id = newOrRecycled.ItemIndex;
        }


        public void AddItemsAt(int index, IList<MyListItemModel> items)
        {      
            Data.InsertItems(index, items);
        }

        // Removes items starting at the given index
        public void RemoveItemsFrom(int index, int count)
        {
            // Only this method and RetrieveDataAndUpdate update the empty-list text; AddItemsAt
            // and SetItems do not.
            Data.RemoveItems(index, count);

            if (Data.List.Count == 0) {
                NoTracksRecordedTextGO.SetActive(true);
                } else {
                NoTracksRecordedTextGO.SetActive(false);
            }
        }

        // Changes the model of all items with the one provided by the <paramref name="items"/>
        public void SetItems(IList<MyListItemModel> items)
        {
            Data.ResetItems(items);
        }

        /// <summary>
        /// Logs a screen view every time the list is enabled, not only the first time.
        /// </summary>
        private void OnEnable()
        {
         
            Flurry.LogEvent("screen. records list");
        }



        /// <summary>
        /// Appends the items to the end, then sets the empty-list text from the resulting count.
        /// </summary>
        public void RetrieveDataAndUpdate(List<MyListItemModel> data)
        {
            OnDataRetrieved(data.ToArray());

            if (Data.List.Count == 0) {
                NoTracksRecordedTextGO.SetActive(true);
            } else {
                NoTracksRecordedTextGO.SetActive(false);
              }


        }

        private void OnDataRetrieved(MyListItemModel[] newItems)
        {
            Data.InsertItemsAtEnd(newItems);




        }
    }
}
