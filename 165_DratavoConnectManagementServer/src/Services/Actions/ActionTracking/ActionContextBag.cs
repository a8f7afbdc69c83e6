/*
 * Holds at most one context item per type key. Adding under a key already in use replaces the old
 * item, and Join and the copy constructor overwrite in the same way, so incoming entries win.
 * Add<T> files an item under T, Add files it under its runtime type, and TryGet<T> matches only
 * exactly typeof(T).
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public class ActionContextBag
{
    private Dictionary<Type, IActionContextBagItem> items = new();

    public int Count => items.Count;

    public ActionContextBag()
    {
    }

    public ActionContextBag(ActionContextBag source)
    {
        if (source == null)
        {
            return;
        }

        foreach (var item in source.items)
        {
            items[item.Key] = item.Value;
        }
    }

    public void Add<T>(IActionContextBagItem item) where T : IActionContextBagItem
    {
        var itemType = typeof(T);
        items[itemType] = item;
    }

    public void Add(IActionContextBagItem item)
    {
        var itemType = item.GetType();
        items[itemType] = item;
    }

    public bool TryGet<T>(out T item)
        where T : IActionContextBagItem
    {
        if (items.TryGetValue(typeof(T), out var result))
        {
            // The cast assumes the stored item is a T; Add<T> does not check this.
            item = (T)result;
            return true;
        }

        item = default;

        return false;
    }

    public IEnumerable<IActionContextBagItem> AllItems => items.Values;

    public void Join(ActionContextBag resultCollection)
    {
        if (resultCollection?.items != null && resultCollection.items.Count > 0)
        {
            foreach (var item in resultCollection.items)
            {
                items[item.Key] = item.Value;
            }
        }
    }
}
