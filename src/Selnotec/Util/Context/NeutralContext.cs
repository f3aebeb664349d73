/*
 * Backs a per-thread key/object store whose map is created lazily on a thread's first Put.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.Util.Context
{
    /// <summary>
    /// 与宿主无关的调用上下文：按键存取对象，每个线程各有一份；存入 null 即移除
    /// </summary>
    public static class NeutralContext
    {
        /// <summary>
        /// ThreadStatic gives every thread its own items, starting null. A field initializer would
        /// run only once, so Put creates the map instead.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, object> items;

        public static object Get(string key)
        {
            object value;
            // A stored null is never kept, so null means absent. A null key returns null before
            // any Put on the thread, but throws once the map exists.
            return items != null && items.TryGetValue(key, out value) ? value : null;
        }

        public static void Put(string key, object value)
        {
            if (items == null)
            {
                items = new Dictionary<string, object>();
            }
            if (value == null)
            {
                items.Remove(key);
            }
            else
            {
                // The indexer overwrites an existing key, where Add would throw on a duplicate.
                items[key] = value;
            }
        }
    }
}
