/*
 * A recycling player list built on BaseListView. SetItems copies the players and passes their
 * count to the base class. The base class then creates, binds and removes pooled rows through the
 * overrides here. A click on any row is forwarded as ItemChosen, and InitSortHeader builds a
 * sortable header lined up with the row prefab's three text columns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tools;
using ClientServer;

namespace UiUtils
{
    public class DgPlayersListView : BaseListView
    {
        [SerializeField]
        private GameObject rowPrefab;

        public event Action<ClassicOnlinePlayer> ItemChosen;

        private List<ClassicOnlinePlayer> Data { get; set; } = new List<ClassicOnlinePlayer>();
        private List<DgPlayerRow> Pool { get; } = new List<DgPlayerRow>();

        public void InitSortHeader(PlayerListSort sort, Action sortChanged)
        {
            var row = rowPrefab.GetComponent<DgPlayerRow>();
            // Each header column is tied to the matching text object of the prefab row, so the
            // header lines up with the rows.
            SortablePlayersHeader.Create((RectTransform)transform, row.transform, sort, ItemHeight, sortChanged,
                new SortablePlayersHeader.Column(row.nameText, "Joueur(se)", PlayerListColumn.Name),
                new SortablePlayersHeader.Column(row.licenseNumText, "Licence", PlayerListColumn.License),
                new SortablePlayersHeader.Column(row.eloText, "ELO", PlayerListColumn.Level));
        }

        public void SetItems(IReadOnlyList<ClassicOnlinePlayer> players)
        {
            // Copies the input so later changes by the caller do not affect the rows; null becomes
            // an empty list.
            Data = players == null ? new List<ClassicOnlinePlayer>() : new List<ClassicOnlinePlayer>(players);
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

        protected override ListViewRow RemoveLastFromPool()
        {
            // Takes the last pooled row off the pool and hands it to the base class, which decides
            // what to do with it.
            var row = Pool[PoolCount - 1];
            Pool.RemoveAt(PoolCount - 1);
            return row;
        }

        protected override ListViewRow InstantiateRow(RectTransform content)
        {
            var row = InstantiateTool.InstantiatePrefab<DgPlayerRow>(rowPrefab, content);
            // Subscribed once when the row is created, so a recycled row never gets a second
            // handler.
            row.Clicked += p => ItemChosen?.Invoke(p);
            Pool.Add(row);
            return row;
        }
    }
}
