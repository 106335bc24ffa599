// Stand-in for the maker's virtualised scroll list (MideRel.UI.DynamicScrollList), written from this
// project's callers: a vertical list in a ScrollRect that asks its provider for the rows in view only,
// and gives back the rows that scroll out of view.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MideRel.UI.DynamicScrollList
{
    public interface IDynamicListItem
    {
    }

    public interface IDynamicListProvider<T>
    {
        int Count { get; }
        float ItemHeight { get; }
        T CreateItem(int index);
        void DisposeItem(T item);
    }

    public abstract class BaseDynamicScrollList<T> : MonoBehaviour where T : Component, IDynamicListItem
    {
        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private RectTransform _content;

        private readonly Dictionary<int, T> _items = new Dictionary<int, T>();
        private IDynamicListProvider<T> _provider;

        /// <summary>Scroll position, 1 at the top of the list and 0 at its bottom.</summary>
        public float Position01
        {
            get { return _scrollRect.verticalNormalizedPosition; }
        }

        /// <summary>Gives back every row of the previous provider and shows the new one's from the top.</summary>
        public void Setup(IDynamicListProvider<T> provider)
        {
            foreach (var item in _items.Values)
            {
                _provider.DisposeItem(item);
            }
            _items.Clear();
            _provider = provider;
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, provider.Count * provider.ItemHeight);
            _scrollRect.verticalNormalizedPosition = 1;
            ShowRowsInView();
        }

        private void LateUpdate()
        {
            if (_provider != null)
            {
                ShowRowsInView();
            }
        }

        private void ShowRowsInView()
        {
            var height = _provider.ItemHeight;
            var viewHeight = ((RectTransform)_scrollRect.transform).rect.height;
            var top = (1 - Position01) * Mathf.Max(0, _provider.Count * height - viewHeight);
            var first = height > 0 ? (int)(top / height) : 0;
            var last = height > 0 ? Mathf.Min(_provider.Count - 1, (int)((top + viewHeight) / height)) : _provider.Count - 1;
            foreach (var index in new List<int>(_items.Keys))
            {
                if (index < first || index > last)
                {
                    _provider.DisposeItem(_items[index]);
                    _items.Remove(index);
                }
            }
            for (var index = first; index <= last; index++)
            {
                if (!_items.ContainsKey(index))
                {
                    var item = _provider.CreateItem(index);
                    var rectTransform = (RectTransform)item.transform;
                    rectTransform.SetParent(_content, false);
                    rectTransform.anchoredPosition = new Vector2(0, -index * height);
                    _items[index] = item;
                }
            }
        }
    }
}
