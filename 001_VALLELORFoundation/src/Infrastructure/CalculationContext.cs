using System;
using System.Threading;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Contains context needed to evaluate objects, such as spice files, within STK.
    /// </summary>
    public class CalculationContext : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// Starting array length; AddFacet enlarges the array on demand.
        /// </summary>
        private const int initialNumberOfFacets = 2;

        /// <summary>
        /// The stored default is only ever a private copy; the getter never returns it directly.
        /// </summary>
        private static CalculationContext s_defaultContext = null;
        private static ICalculationContextStorageStrategy s_calculationContextStorageStrategy
            = new ThreadStaticCalculationContextStorageStrategy();

        private CalculationContextFacet[] m_facets;

        /// <summary>
        /// Gets or sets the calculation context for this thread.
        /// </summary>
        public static CalculationContext Instance
        {
            // Delegates to the current storage strategy. Replacing the strategy changes where
            // every thread reads and writes its context.
            get { return s_calculationContextStorageStrategy.GetContext(); }
            set { s_calculationContextStorageStrategy.SetContext(value); }
        }

        /// <summary>
        /// Gets or sets the calculation context storage strategy.
        /// </summary>
        public static ICalculationContextStorageStrategy CalculationContextStorageStrategy
        {
            get { return s_calculationContextStorageStrategy; }
            set { s_calculationContextStorageStrategy = value; }
        }

        /// <summary>
        /// Gets or sets the default CalculationContext for new thread CultureContexts.
        /// </summary>
        public static CalculationContext DefaultForNewContexts
        {
            get 
            {
                // With no default set, each call returns a new empty context. Otherwise the caller
                // gets a fresh copy, so threads never share the stored default.
                if (s_defaultContext == null)
                    return new CalculationContext();
                return (CalculationContext)CopyForAnotherThread.Copy(s_defaultContext); 
            }
            set
            {
                if (value == null)
                {
                    s_defaultContext = null;
                }
                else
                {
                    // The value is copied on set as well, so later changes to the caller's
                    // instance do not alter the default.
                    s_defaultContext = (CalculationContext)CopyForAnotherThread.Copy(value);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is thread safe and can be used on multiple threads at the same time.
        /// </summary>
        public bool IsThreadSafe
        {
            get { return false; }
        }

        /// <summary>
        /// Shared by all instances. It counts the IDs handed out by GetNextFacetId, starting from
        /// 0.
        /// </summary>
        private static int s_nextFacetId;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationContext" /> class.
        /// </summary>
        public CalculationContext()
        {
            m_facets = new CalculationContextFacet[initialNumberOfFacets];
        }

        /// <summary>
        /// Makes a copy of an existing instance.
        /// </summary>
        /// <remarks>This method is used to copy instances for sending to a different thread.</remarks>
        /// <param name="existingInstance">The object to copy.</param>
        /// <param name="context">Contains a mapping of <see cref="ICloneWithContext"/> instances to their copies.</param>
        protected CalculationContext(CalculationContext existingInstance, CopyContext context)
        {
            context.AddObjectMapping(existingInstance, this);
            m_facets = new CalculationContextFacet[existingInstance.m_facets.Length];
            for (int i = 0; i < existingInstance.m_facets.Length; ++i)
            {
                // Each facet goes through the copy context, so the copy holds whatever that
                // context maps each facet to.
                m_facets[i] = context.UpdateReference(existingInstance.m_facets[i]);
            }
        }

        /// <summary>
        /// Makes a copy of an existing instance.
        /// </summary>
        /// <remarks>This method is used to copy instances for sending to a different thread.</remarks>
        /// <param name="context">Contains a mapping of <see cref="ICloneWithContext"/> instances to their copies.</param>
        /// <returns>A copy of the current instance.</returns>
        public object Clone(CopyContext context)
        {
            return new CalculationContext(this, context);
        }

        /// <summary>
        /// Gets the calculation context facet for a given ID.
        /// </summary>
        /// <param name="facetId">The calculation context facet ID.</param>
        /// <returns>The calculation context facet with a given ID, or null if it does not exist in the 
        /// current scope.</returns>
        public CalculationContextFacet GetFacet(int facetId)
        {
            CalculationContextFacet ret = null;
            // An ID past the end of the array was never set in this context and reads as null, the
            // same as an empty slot.
            if (facetId < m_facets.Length)
            {
                ret = m_facets[facetId];
            }
            return ret;
        }

        /// <summary>
        /// Maps a facet ID to a calculation context facet.
        /// </summary>
        /// <param name="facetId">The calculation context facet ID.</param>
        /// <param name="facet">The calculation context facet to associate with the facetID.</param>
        /// <exception cref="ArgumentOutOfRangeException">facetId is greater than the
        /// number of facet IDs that have been allocated.  Facet IDs should only be
        /// allocated statically, and should always be allocated before they are used.</exception>
        public void AddFacet(int facetId, CalculationContextFacet facet)
        {
            if (facetId >= m_facets.Length)
            {
                // The array may grow only for IDs already handed out by GetNextFacetId. Any larger
                // ID is rejected.
                if (facetId >= s_nextFacetId)
                {
                    throw new ArgumentOutOfRangeException("facetId", 
                        CoreLocalization.FacetIDNotAllocated);
                }
                // The array grows to at least double its length. For example, length 2 with ID 5
                // gives max(6, 4) = 6, and ID 2 gives max(3, 4) = 4.
                Array.Resize(ref m_facets, Math.Max(facetId + 1, 2 * m_facets.Length));
            }
            m_facets[facetId] = facet;
        }

        /// <summary>
        /// Allocate the next facet ID.  This should only be called statically to
        /// allocate facet IDs that need to be globally unique.
        /// </summary>
        /// <returns>The nextFacetID that has been allocated.</returns>
        public static int GetNextFacetId()
        {
            // Increment returns the new value, so subtracting 1 gives the value before the
            // increment. The first call returns 0, and concurrent callers each receive a distinct
            // ID.
            return Interlocked.Increment(ref s_nextFacetId) - 1;
        }
    }
}
