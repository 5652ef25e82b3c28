/*
 * Object pool that records, for each stored value, whether it is currently taken. A caller frees
 * everything with CollectAll, then asks Take for values, preferring to get back a specific earlier
 * value and otherwise creating one. RemoveAll, Purge and Merge change membership directly. Values
 * are matched by reference, not by equality.
 */
using System.Collections.Generic;
using System;

public class Pool<T> where T : class
{
    List<Packet> _packets = new List<Packet>();
    /// <summary>
    /// Because Packet is a struct, every change to use is made on a copy that is then written back
    /// into the list.
    /// </summary>
    struct Packet
    {
        public bool use;
        public T value;
    }

    /// <summary>
    /// Returns recommendValue only if it is in the pool and free, and marks it taken. Otherwise,
    /// including when recommendValue is null or already taken, it calls Create and adds the result
    /// as taken.
    /// </summary>
    public T Take(T recommendValue, Func<T> Create)
    {
        if (!ReferenceEquals(null, recommendValue)) {
            for (int i = 0; i < _packets.Count; i++)
            {
                if (ReferenceEquals(_packets[i].value, recommendValue))
                {
                    Packet packet = _packets[i];
                    if (!packet.use)
                    {
                        packet.use = true;
                        _packets[i] = packet;
                        return packet.value;
                    }
                }
            }
        }
        Packet p = new Packet()
        {
            use = true,
            value = Create()
        };
        _packets.Add(p);
        return p.value;
    }
    /// <summary>
    /// Frees every entry without removing any, so the next round of Take calls can reclaim them.
    /// </summary>
    public void CollectAll()
    {
        for (int i = 0; i < _packets.Count; i++)
        {
            Packet p = _packets[i];
            p.use = false;
            _packets[i] = p;
        }
    }
    /// <summary>
    /// DestroyContent runs on each matching value as it is removed from the list.
    /// </summary>
    public void RemoveAll(Func<T, bool> predicate, Action<T> DestroyContent)
    {
        _packets.RemoveAll(packet => {
            bool result = predicate(packet.value);
            if (result)
            {
                DestroyContent(packet.value);
            }
            return result;
        });
    }

    public void Purge(T value)
    {
        _packets.RemoveAll(packet => ReferenceEquals(packet.value, value));
    }
    /// <summary>
    /// Adds the value as a free entry, without checking whether the same reference is already
    /// stored.
    /// </summary>
    public void Merge(T value)
    {
        Packet p = new Packet()
        {
            use = false,
            value = value
        };
        _packets.Add(p);
    }

    public void ForEach(Action<T> action)
    {
        _packets.ForEach(p=> {
            action(p.value);
        });
    }
    public void Clear()
    {
        _packets.Clear();
    }

    /// <summary>
    /// Yields every stored value, whether taken or free.
    /// </summary>
    public IEnumerable<T> GetValueEnumrator()
    {
       foreach(var packet in _packets)
        {
            yield return packet.value;
        }
    }
}
