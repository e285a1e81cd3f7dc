/*
 * Feeds game rooms into a pooled list view and forwards a row click as ItemChosen. SetItems keeps
 * its own copy of the room list and hands the count to the base SetItems. The overrides then give
 * the base the pool and data counts and bind a pooled row to a data index. They also create rows,
 * each subscribed to its click event and added to the pool, and remove rows from the end of the
 * pool.
 */
using System;
using System.Collections.Generic;
using ClientServer;
using Tools;
using UnityEngine;

namespace UiUtils
{
    public class MatchesListView : BaseListView
    {
        [SerializeField] private GameObject rowPrefab;
        private List<GameRoomTransfer> Data { get; set; } = new List<GameRoomTransfer>();
        private List<MatchRow> Pool { get; } = new List<MatchRow>();

        public event Action<GameRoomTransfer> ItemChosen;

        /// <summary>
        /// Row height is 100 on mobile and 90 elsewhere. Mobile also widens the spacing to 15 in
        /// Awake, after the base has initialised.
        /// </summary>
        protected override int ItemHeight => PlatformTool.IsMobile ? 100 : 90;

        protected override void Awake()
        {
            base.Awake();
            if (PlatformTool.IsMobile)
            {
                spacing = 15;
            }
        }

        public void SetItems(IReadOnlyList<GameRoomTransfer> players)
        {
            // Copies the input, so later changes to the caller's list do not reach the view. A
            // null input becomes an empty list.
            Data = players == null ? new List<GameRoomTransfer>() : new List<GameRoomTransfer>(players);
            SetItems(Data.Count);
        }

        protected override int PoolCount => Pool.Count;
        protected override int DataCount => Data.Count;

        protected override void BindData(int i, int dataIndex)
        {
            Pool[i].Bind(Data[dataIndex]);
        }

        protected override GameObject GetPoolRowGameObject(int i)
        {
            return Pool[i].gameObject;
        }

        /// <summary>
        /// Takes the last pooled row out and returns it. What happens to the row afterwards is up
        /// to the caller.
        /// </summary>
        protected override ListViewRow RemoveLastFromPool()
        {
            var tmp = Pool[PoolCount - 1];
            Pool.RemoveAt(PoolCount - 1);
            return tmp;
        }

        protected override ListViewRow InstantiateRow(RectTransform content)
        {
            var row = Tools.InstantiateTool.InstantiatePrefab<MatchRow>(rowPrefab, content);
            // Each new row forwards its click to ItemChosen. The row is added to Pool here, so
            // PoolCount grows with every instantiation.
            row.Clicked += p =>
            {
                ItemChosen?.Invoke(p);
            };
            Pool.Add(row);
            return row;
        }
    }
}
