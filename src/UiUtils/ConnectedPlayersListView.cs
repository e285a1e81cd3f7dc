/*
 * Feeds a BaseListView with connected-player rows by keeping its own copy of the player list and a
 * pool of ConnectedPlayerRow instances. The base class reads PoolCount and DataCount and calls
 * InstantiateRow, RemoveLastFromPool and BindData to grow, shrink and fill the pool. Every row
 * click is passed on through ItemChosen. InitSortHeader builds a sortable header that lines up
 * with the row layout.
 */
using System;
using System.Collections.Generic;
using ClientServer;
using UnityEngine;

namespace UiUtils
{
    public class ConnectedPlayersListView : BaseListView
    {
        #region Life cycle

        [SerializeField] private GameObject rowPrefab;

        #endregion

        #region Init

        public event Action<IRoomPlayerInfo> ItemChosen;

        /// <summary>
        /// The header columns take their geometry from the prefab row's own text fields (name, ELO,
        /// club, match), so they line up with the rows. The header is sized with ItemHeight;
        /// sortChanged is passed through to the header unchanged.
        /// </summary>
        public void InitSortHeader(PlayerListSort sort, Action sortChanged)
        {
            ConnectedPlayerRow prefabRow = rowPrefab.GetComponent<ConnectedPlayerRow>();
            SortablePlayersHeader.Create(
                transform as RectTransform,
                prefabRow.transform,
                sort,
                ItemHeight,
                sortChanged,
                new SortablePlayersHeader.Column(prefabRow.nameText, "Joueur(se)", PlayerListColumn.Name),
                new SortablePlayersHeader.Column(prefabRow.eloText, "ELO", PlayerListColumn.Level),
                new SortablePlayersHeader.Column(prefabRow.clubText, "Club", PlayerListColumn.Club),
                new SortablePlayersHeader.Column(prefabRow.roomText, "Match", PlayerListColumn.Match)
            );
        }

        #endregion

        #region Data

        private List<IRoomPlayerInfo> Data { get; set; } = new();
        public void SetItems(IReadOnlyList<IRoomPlayerInfo> players)
        {
            // A null argument becomes an empty list. A non-null one is copied, so later changes to
            // the caller's list are not shown until SetItems is called again.
            Data = players == null ? new List<IRoomPlayerInfo>() : new List<IRoomPlayerInfo>(players);
            // Calls the base overload with the new count so it can resize the pool and rebind the
            // rows.
            SetItems(Data.Count);
        }

        #endregion

        #region ValuesLogic

        private List<ConnectedPlayerRow> Pool { get; } = new();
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
        /// Takes the last pooled row off the list and returns it to the base class. The pool must
        /// not be empty here.
        /// </summary>
        protected override ListViewRow RemoveLastFromPool()
        {
            ConnectedPlayerRow row = Pool[PoolCount - 1];
            Pool.RemoveAt(PoolCount - 1);
            return row;
        }

        protected override ListViewRow InstantiateRow(RectTransform content)
        {
            ConnectedPlayerRow row = Tools.InstantiateTool.InstantiatePrefab<ConnectedPlayerRow>(rowPrefab, content);
            // The click handler is attached once, when the row is created. A pooled row that is
            // rebound later keeps one handler and reports the player it was last bound to.
            row.Clicked += p => ItemChosen?.Invoke(p);
            Pool.Add(row);
            return row;
        }

        #endregion
    }
}
