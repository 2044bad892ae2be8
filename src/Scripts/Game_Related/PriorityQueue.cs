using System;
using System.Collections.Generic;

//highest priority first; equal priorities keep the order they were added in
public class PriorityQueue<T>
{
    private List<KeyValuePair<float, T>> items = new List<KeyValuePair<float, T>>();

    public int Count { get { return items.Count; } }

    public void Add(T item, float priority)
    {
        int index = items.FindIndex(a => a.Key < priority);
        items.Insert(index < 0 ? items.Count : index, new KeyValuePair<float, T>(priority, item));
    }

    public T Peek()
    {
        return items[0].Value;
    }

    public bool Contains(Predicate<T> predicate)
    {
        return items.Exists(a => predicate(a.Value));
    }

    //tests every item once; onRemoved runs right after each removal, so it sees the queue without that item
    public void Remove(Predicate<T> predicate, System.Action<T> onRemoved)
    {
        for (int i = 0; i < items.Count;)
        {
            T item = items[i].Value;
            if (predicate(item))
            {
                items.RemoveAt(i);
                onRemoved(item);
            }
            else
            {
                i++;
            }
        }
    }
}
