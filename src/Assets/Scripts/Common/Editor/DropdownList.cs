/*
 * Base for dropdown lists keyed by T. SetItems destroys the current rows and instantiates one
 * DropdownItem per (text, type) pair under itemsTransform, colored with the normal set, and each
 * row's click raises OnClickItem with that row's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BreakFast
{
    public abstract class DropdownList<T> : MonoBehaviour
    {
        [SerializeField] protected RectTransform itemsTransform;
        [SerializeField] protected DropdownItem itemPrefab;
        
        [Header("Item ColorSets")]
        [SerializeField] protected DropdownColorSet normal;
        [SerializeField] protected DropdownColorSet selected;
        
        /// <summary>
        /// Pairs each row's key with its instantiated item so that SetItems can destroy the rows
        /// when replacing them.
        /// </summary>
        protected List<(T type,DropdownItem item)> items = new List<(T type, DropdownItem item)>();
        
        public event Action<T> OnClickItem;
        
        protected virtual DropdownItem instantiateItem((string text, T type) item)
        {
            var newItem = Instantiate(this.itemPrefab,this.itemsTransform);
            newItem.SetColor(this.normal);
            newItem.Label = item.text;
            // The lambda captures this item's tuple, so each row reports its own type rather than
            // the last one added.
            newItem.OnClick += (() => 
            {
                this.OnClickItem?.Invoke(item.type);
            });
            return newItem;
        }

        protected virtual void SetItems(IEnumerable<(string text,T type)> items)
        {
            if (this.items.Count > 0)
            {
                // 古い項目を消す
                foreach (var entry in this.items)
                {
                    Destroy(entry.item.gameObject);
                }
                this.items.Clear();
            }

            foreach (var item in items.ToList())
            {
                var newItem = this.instantiateItem(item);
                this.items.Add((item.type,newItem));
                
            }
        }
    }
}
