/*
 * A pool of Resettable objects that are handed out in turn: callers fill it with Add, then
 * getAvailableObject scans from a rotating index for an entry whose isActive is false, soft-resets
 * it and returns it. SoftReset rewinds the index and soft-resets every entry, so the next scan
 * starts from the first one again.
 */
using System.Collections.Generic;

namespace CurseOfTheCrescentIsleDX.Common
{
    public class Pool<T>
    {
        private int index = 0;
        private List<Resettable> _list;
        public List<Resettable> List { get { return _list; } }

        public Pool(int maxSize)
        {
            // maxSize only presets the list's capacity, so Add can still grow the list past it.
            _list = new List<Resettable>(maxSize);
        }

        public void SoftReset()
        {
            index = 0;
            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].SoftReset();
            }
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public int Capacity
        {
            get
            {
                return _list.Capacity;
            }
        }

        public void Add(Resettable obj)
        {
            _list.Add(obj);
        }

        /// <summary>
        /// Example with three entries, index 2, entry 2 active and entry 0 free: entry 2 moves
        /// index to 0, so i becomes -1 and then 0, entry 0 is returned, and index is left at 1. An
        /// empty pool skips the loop and returns null, so the modulo never divides by zero.
        /// </summary>
        public Resettable getAvailableObject()
        {
            // Each entry is looked at once at most, so a pool with none free gives null.
            for (int i = index, looked = 0; i < _list.Count && looked < _list.Count; ++i, ++looked)
            {
                if (!_list[i].isActive())
                {
                    index++;
                    // Wrapping here makes the next call start just after the entry handed out.
                    index = index % _list.Count;
                    _list[i].SoftReset();
                    return _list[i];
                }
                else
                {
                    index++;
                    index = index % _list.Count;
                    if (index == 0)
                    {
                        // The loop's ++i runs next, so after wrapping the scan resumes at entry 0.
                        i = -1;
                    }
                }
            }
            return null;
        }
    }
}
