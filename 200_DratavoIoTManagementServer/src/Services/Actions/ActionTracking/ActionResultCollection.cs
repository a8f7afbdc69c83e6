namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// Holder for <see cref="ActionResultItem"/> instances (or instances derived from <see cref="ActionResultItem"/>)
    /// </summary>
    public class ActionResultCollection
    {
        public int Count => items.Count;

        /// <summary>
        /// Each type holds at most one item, and a later item of the same type replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<Type, ActionResultItem> items = new Dictionary<Type, ActionResultItem>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public ActionResultCollection() { }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="source">the source from which to copy</param>
        public ActionResultCollection(ActionResultCollection source)
        {
            if (source == null)
            {
                return;
            }

            foreach (var entry in source.items)
            {
                items[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Add a new item of type T to the collection. Any existing entries of type T will be replaced.
        /// </summary>
        /// <typeparam name="T">the item type</typeparam>
        /// <param name="item">the item to be added</param>
        public void Add<T>(ActionResultItem item) where T : ActionResultItem
        {
            // The key is T, not the item's runtime type, so an item of a derived type added as its
            // base is found only through T.
            items[typeof(T)] = item;
        }

        /// <summary>
        /// Add a new item of any type to the collection.
        /// Unlike Add&lt;T&gt; the type is derived from the item itself. This is useful for adding supplementary results that the derivation of the type is not known.
        /// Any existing entries of the type will be replaced.
        /// </summary>
        /// <param name="item">the item to be added</param>
        public void Add(ActionResultItem item)
        {
            // The key is the runtime type, so TryGet works only with that exact type and not with
            // a base type.
            items[item.GetType()] = item;
        }

        /// <summary>
        /// Try to get an item of type T from the collection.
        /// </summary>
        /// <typeparam name="T">the type of item requested</typeparam>
        /// <param name="item">the retrieved item, or null if not found</param>
        /// <returns>true if found, else false</returns>
        public bool TryGet<T>(out T item) where T : ActionResultItem
        {
            if (!items.TryGetValue(typeof(T), out var baseItem))
            {
                item = default;
                return false;
            }

            // This cast can throw if Add<T> stored an item that is not a T.
            item = (T)baseItem;
            return true;
        }

        /// <summary>
        /// Enumerate all known results
        /// </summary>
        public IEnumerable<ActionResultItem> AllItems => items.Values;

        /// <summary>
        /// Combined multiple instances of ActionResultCollection into one.
        /// This can be used to combine supplemental results to the active result.
        /// </summary>
        /// <param name="resultCollection">Other instance of extra results to be joined</param>
        /// <remarks>
        /// Only errors are ever added to the other instance of ActionResultCollection. Thus a non null, non empty resultCollection represents errors.
        /// If the resultCollection is known to be non null, non empty then simply call Add(collection) to append them.
        /// Otherwise check if the result is null or empty, before calling Add(collection) to append it.
        /// A "cleaner" check is done in Join(collection) to simplify safe "always call" implementations.
        /// </remarks>
        public void Join(ActionResultCollection resultCollection)
        {
            // When the same type appears in both, the entry from the joined collection replaces
            // the existing one; a null or empty collection changes nothing.
            if (resultCollection?.items != null && resultCollection.items.Count > 0)
            {
                foreach (var entry in resultCollection.items)
                {
                    items[entry.Key] = entry.Value;
                }
            }
        }
    }
}
