using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A collection of functions used by a <see cref="DurationFunctionExplorer"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    [SuppressMessage("Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers")]

    public class DurationFunctionCollection : Collection<DurationFunctionDetails>
    {
        /// <summary>
        /// Every item gets this explorer while it belongs to the collection and loses it (null)
        /// when removed or cleared.
        /// </summary>
        private DurationFunctionExplorer m_explorer;

        internal DurationFunctionCollection(DurationFunctionExplorer explorer)
        {
            m_explorer = explorer;
        }

        /// <summary>
        /// Adds a new <see cref="DurationSimpleFunction"/> to the collection.
        /// </summary>
        /// <param name="function">The function to add.</param>
        /// <param name="threshold">The threshold that the function will be explored for.</param>
        /// <returns>A <see cref="DurationFunctionDetails"/> that can be used to set details on the function.</returns>
        public DurationFunctionDetails Add(DurationSimpleFunction function, double threshold)
        {
            // The initializer sets the explorer before Thresholds is filled. base.Add then goes
            // through InsertItem, which sets it again.
            var details = new DurationFunctionDetails(function) { Explorer = m_explorer };
            details.Thresholds.Add(threshold);

            base.Add(details);
            return details;
        }

        /// <summary>
        /// Adds a new <see cref="DurationSimpleFunction"/> to the collection.
        /// </summary>
        /// <param name="function">The function to add.</param>
        /// <returns>A <see cref="DurationFunctionDetails"/> that can be used to set details on the function.</returns>
        public DurationFunctionDetails Add(DurationSimpleFunction function)
        {
            var details = new DurationFunctionDetails(function) { Explorer = m_explorer };

            base.Add(details);
            return details;
        }

        protected override void InsertItem(int index, DurationFunctionDetails item)
        {
            base.InsertItem(index, item);
            item.Explorer = m_explorer;
        }

        protected override void ClearItems()
        {
            // Items are detached before base.ClearItems, because once the list is cleared they can
            // no longer be enumerated.
            foreach (var item in this)
                item.Explorer = null;
            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal, because the index no longer refers to it afterward.
            var function = this[index];
            base.RemoveItem(index);
            if (function != null)
                function.Explorer = null;
        }

        protected override void SetItem(int index, DurationFunctionDetails item)
        {
            // The incoming item gets this collection's explorer.
            base.SetItem(index, item);
            item.Explorer = m_explorer;
        }
    }
}
