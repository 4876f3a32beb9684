// Stand-in for Optimized ScrollView Adapter (Com.TheFallenGames.OSA): a plain list or grid that makes one views holder
// per item under the content and binds them all again whenever the data changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Com.TheFallenGames.OSA.CustomParams;
using UnityEngine;

namespace Com.TheFallenGames.OSA.CustomParams
{
    [Serializable]
    public class BaseParams
    {
        /// <summary>Where the items' views are placed.</summary>
        public RectTransform Content;
    }

    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        public RectTransform itemPrefab;
    }
}

namespace Com.TheFallenGames.OSA.Core
{
    public abstract class AbstractViewsHolder
    {
        public RectTransform root;
        public int ItemIndex { get; set; }

        public virtual void CollectViews()
        {
        }

        public void Init(RectTransform rootPrefab, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true)
        {
            root = (RectTransform)UnityEngine.Object.Instantiate(rootPrefab.gameObject).transform;
            ItemIndex = itemIndex;
            if (activateRootGameObject) root.gameObject.SetActive(true);
            if (callCollectViews) CollectViews();
        }
    }

    public abstract class BaseItemViewsHolder : AbstractViewsHolder
    {
    }

    public interface IOSA
    {
        void ResetItems(int itemsCount);
    }

    /// <summary>Makes a views holder per item under Parameters.Content; every change makes and binds them anew.</summary>
    public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IOSA
        where TParams : BaseParams, new()
        where TItemViewsHolder : BaseItemViewsHolder
    {
        public TParams _Params = new TParams();
        [NonSerialized]
        private readonly List<TItemViewsHolder> holders = new List<TItemViewsHolder>();

        public TParams Parameters => _Params;

        /// <summary>
        /// Empty here, where no setup is needed before ResetItems, while OSA initializes the
        /// adapter in Start.
        /// </summary>
        protected virtual void Start()
        {
        }

        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);

        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);

        public void ResetItems(int itemsCount)
        {
            foreach (TItemViewsHolder holder in holders) Destroy(holder.root.gameObject);
            holders.Clear();
            for (int i = 0; i < itemsCount; i++)
            {
                TItemViewsHolder holder = CreateViewsHolder(i);
                holder.root.SetParent(_Params.Content, false);
                holders.Add(holder);
            }
            Refresh();
        }

        public void Refresh()
        {
            foreach (TItemViewsHolder holder in holders) UpdateViewsHolder(holder);
        }
    }
}

namespace Com.TheFallenGames.OSA.CustomAdapters.GridView
{
    [Serializable]
    public class GridParams : BaseParams
    {
        public RectTransform CellPrefab;
    }

    public abstract class CellViewsHolder : Core.BaseItemViewsHolder
    {
    }

    /// <summary>A grid is a list of cells here: one cell views holder per item.</summary>
    public abstract class GridAdapter<TParams, TCellVH> : Core.OSA<TParams, TCellVH>
        where TParams : GridParams, new()
        where TCellVH : CellViewsHolder, new()
    {
        protected override TCellVH CreateViewsHolder(int itemIndex)
        {
            var holder = new TCellVH();
            holder.Init(_Params.CellPrefab, itemIndex);
            return holder;
        }

        protected override void UpdateViewsHolder(TCellVH newOrRecycled) => UpdateCellViewsHolder(newOrRecycled);

        protected abstract void UpdateCellViewsHolder(TCellVH viewsHolder);
    }
}

namespace Com.TheFallenGames.OSA.DataHelpers
{
    /// <summary>Keeps the items and tells the adapter of every change.</summary>
    public class SimpleDataHelper<T>
    {
        private readonly Core.IOSA adapter;

        /// <summary>
        /// keepVelocityOnCountChange is ignored, as this stub has no scrolling.
        /// </summary>
        public SimpleDataHelper(Core.IOSA adapter, bool keepVelocityOnCountChange = true)
        {
            this.adapter = adapter;
        }

        public List<T> List { get; private set; } = new List<T>();
        public int Count => List.Count;
        public T this[int index] => List[index];

        public void InsertItems(int index, IList<T> models)
        {
            List.InsertRange(index, models);
            // Every change rebuilds all views holders through ResetItems, while OSA's helper tells
            // the adapter only of the inserted or removed range.
            NotifyListChangedExternally();
        }

        public void InsertItemsAtEnd(IList<T> models) => InsertItems(List.Count, models);

        public void RemoveItems(int index, int count)
        {
            List.RemoveRange(index, count);
            NotifyListChangedExternally();
        }

        public void ResetItems(IList<T> models)
        {
            List = models.ToList();
            NotifyListChangedExternally();
        }

        /// <summary>
        /// freezeEndEdge is ignored here.
        /// </summary>
        public void NotifyListChangedExternally(bool freezeEndEdge = false) => adapter.ResetItems(List.Count);
    }
}
