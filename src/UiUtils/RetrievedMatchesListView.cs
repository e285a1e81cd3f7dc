/*
 * Pooled list view of retrieved matches. SetItems snapshots the given list and passes its count to
 * the base list view, which works through the overrides here to create, bind, fetch and remove
 * pooled rows. Each created row's Clicked event is forwarded as ItemChosen.
 */
using System;
using System.Collections.Generic;
using ClientServer;
using Tools;
using UnityEngine;

namespace UiUtils
{
    public class RetrievedMatchesListView : BaseListView
    {
        [SerializeField]
        private GameObject rowPrefab;

        private List<IRetrievedBaseClassicMatchInfo> Data { get; set; } = new List<IRetrievedBaseClassicMatchInfo>();
        private List<RetrievedMatchRow> Pool { get; } = new List<RetrievedMatchRow>();

        /// <summary>
        /// Row height per platform: 100 on mobile, 90 elsewhere.
        /// </summary>
        protected override int ItemHeight => PlatformTool.IsMobile ? 100 : 90;

        public event Action<IRetrievedBaseClassicMatchInfo> ItemChosen;

        protected override void Awake()
        {
            base.Awake();

            if (PlatformTool.IsMobile)
            {
                spacing = 15f;
            }
        }

        public void SetItems(IReadOnlyList<IRetrievedBaseClassicMatchInfo> players)
        {
            // A null argument becomes an empty list. Otherwise the items are copied, so later
            // changes to the caller's list do not affect rows that are already bound.
            Data = players == null
                ? new List<IRetrievedBaseClassicMatchInfo>()
                : new List<IRetrievedBaseClassicMatchInfo>(players);
            SetItems(Data.Count);
        }

        protected override int PoolCount => Pool.Count;
        protected override int DataCount => Data.Count;

        protected override void BindData(int i, int dataIndex)
        {
            // i is a pool slot and dataIndex an item index, so one row can show different items as
            // the base view reuses it.
            Pool[i].Bind(Data[dataIndex]);
        }

        protected override GameObject GetPoolRowGameObject(int i)
        {
            return Pool[i].gameObject;
        }

        protected override ListViewRow RemoveLastFromPool()
        {
            // Takes the last pooled row out of the pool list and returns it; Pool and PoolCount
            // shrink by one.
            var result = Pool[PoolCount - 1];
            Pool.RemoveAt(PoolCount - 1);
            return result;
        }

        protected override ListViewRow InstantiateRow(RectTransform content)
        {
            var row = InstantiateTool.InstantiatePrefab<RetrievedMatchRow>(rowPrefab, content);
            // Subscribed once at creation, so a row keeps forwarding clicks however many times it
            // is rebound.
            row.Clicked += p => ItemChosen?.Invoke(p);
            Pool.Add(row);
            return row;
        }
    }
}
