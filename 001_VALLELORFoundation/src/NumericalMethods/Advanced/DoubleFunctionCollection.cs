using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A collection of the functions explored by a <see cref="DoubleFunctionExplorer"/>.
    /// </summary>
    public class DoubleFunctionCollection : Collection<DoubleFunctionDetails>
    {
        private DoubleFunctionExplorer m_explorer;

        /// <summary>
        /// Internal, so each collection is created by and tied to a single explorer.
        /// </summary>
        internal DoubleFunctionCollection(DoubleFunctionExplorer explorer)
        {
            m_explorer = explorer;
        }

        /// <summary>
        /// Adds a function to explore with a single threshold.
        /// </summary>
        /// <param name="function">The function to explore.</param>
        /// <param name="threshold">The threshold to find crossings of.</param>
        /// <returns>The details of the added function.</returns>
        public DoubleFunctionDetails Add(DoubleSimpleFunction function, double threshold)
        {
            var details = new DoubleFunctionDetails(function);
            details.Explorer = m_explorer;
            // Thresholds are attached before the details enter the collection, so the explorer
            // never sees the function without its threshold.
            details.Thresholds.Add(threshold);
            base.Add(details);
            return details;
        }

        /// <summary>
        /// Adds a function to explore.
        /// </summary>
        /// <param name="function">The function to explore.</param>
        /// <returns>The details of the added function.</returns>
        public DoubleFunctionDetails Add(DoubleSimpleFunction function)
        {
            var details = new DoubleFunctionDetails(function);
            details.Explorer = m_explorer;
            base.Add(details);
            return details;
        }

        /// <summary>
        /// Inserts an item and associates it with the explorer.
        /// </summary>
        /// <param name="index">The index at which to insert.</param>
        /// <param name="item">The item to insert.</param>
        protected override void InsertItem(int index, DoubleFunctionDetails item)
        {
            // Collection<T>.Add and Insert both route here, so every item entering the collection
            // is tied to this explorer. A null item is inserted first and then throws on the
            // Explorer assignment.
            base.InsertItem(index, item);
            item.Explorer = m_explorer;
        }

        /// <summary>
        /// Removes all items and detaches them from the explorer.
        /// </summary>
        protected override void ClearItems()
        {
            // Items are detached while they can still be enumerated, before the base call empties
            // the list.
            foreach (DoubleFunctionDetails details in this)
                details.Explorer = null;
            base.ClearItems();
        }

        /// <summary>
        /// Removes an item and detaches it from the explorer.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The item is fetched before removal because afterwards the index refers to a
            // different item or to none.
            DoubleFunctionDetails details = base[index];
            base.RemoveItem(index);
            if (details != null)
                details.Explorer = null;
        }

        /// <summary>
        /// Replaces an item and associates the new item with the explorer.
        /// </summary>
        /// <param name="index">The index of the item to replace.</param>
        /// <param name="item">The new item.</param>
        protected override void SetItem(int index, DoubleFunctionDetails item)
        {
            // Assigning through the indexer attaches the new item to this explorer.
            base.SetItem(index, item);
            item.Explorer = m_explorer;
        }
    }
}
