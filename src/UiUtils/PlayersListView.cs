/*
 * Supplies tournament players and a pool of recycled TournamentPlayerRow objects to BaseListView,
 * which decides which pooled row shows which player. Clicks on any row are forwarded as
 * ItemChosen.
 */
using System;
using System.Collections.Generic;
using Game;
using Tools;
using UnityEngine;

namespace UiUtils
{
    public class PlayersListView : BaseListView
    {
        public event Action<TournamentPlayer> ItemChosen;

        [SerializeField] private GameObject rowPrefab;

        private List<TournamentPlayer> Data { get; set; } = new();
        private List<TournamentPlayerRow> Pool { get; } = new();

        public void SetItems(IReadOnlyList<TournamentPlayer> players)
        {
            // The input is copied, so later changes to the caller's list do not reach the view
            // until SetItems is called again; null becomes an empty list.
            Data = players == null ? new List<TournamentPlayer>() : new List<TournamentPlayer>(players);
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
            TournamentPlayerRow row = Pool[PoolCount - 1];
            Pool.RemoveAt(PoolCount - 1);
            return row;
        }

        protected override ListViewRow InstantiateRow(RectTransform content)
        {
            TournamentPlayerRow row = InstantiateTool.InstantiatePrefab<TournamentPlayerRow>(rowPrefab, content);
            // This handler is added once, when the row is created.
            row.Clicked += player => ItemChosen?.Invoke(player);
            Pool.Add(row);
            return row;
        }
    }
}
