/*
 * Shows a data list by reusing item instances. Populate binds each element to a pooled item by
 * position, instantiating the prefab under contentRoot only when the pool is too short. Surplus
 * items are deactivated rather than destroyed, and Clear hides every pooled item but keeps it for
 * the next Populate.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IUIListItem<T>
{
    void SetData(T data, int index);
}

public class UIList<T, TItem> : MonoBehaviour where TItem : MonoBehaviour, IUIListItem<T>
{
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Transform contentRoot;

    private readonly List<TItem> pooledItems = new List<TItem>();

    public void Populate(List<T> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            TItem entry;

            if (i < pooledItems.Count)
            {
                entry = pooledItems[i];
                entry.gameObject.SetActive(true);
            }
            else
            {
                GameObject obj = Instantiate(itemPrefab, contentRoot);
                // The prefab must carry a TItem component; otherwise GetComponent returns null and
                // the SetData call below throws.
                entry = obj.GetComponent<TItem>();
                pooledItems.Add(entry);
            }

            entry.SetData(items[i], i);
        }

        // Items past the new count are hidden: a pool of 5 populated with 3 elements hides items 3
        // and 4.
        for (int i = items.Count; i < pooledItems.Count; i++)
        {
            pooledItems[i].gameObject.SetActive(false);
        }
    }

    public void Clear()
    {
        foreach (var entry in pooledItems)
        {
            entry.gameObject.SetActive(false);
        }
    }
}
