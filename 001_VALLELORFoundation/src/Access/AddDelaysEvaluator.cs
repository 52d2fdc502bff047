/*
 * Sums the propagation delays along a chain of links that starts at a given object. Each link adds
 * either its offset-to-reception or its offset-to-transmission evaluator, depending on which end
 * of the link the walk currently stands at. Each evaluator is then sampled at the original date
 * shifted by the delay accumulated so far. Availability is found in two passes: a forward pass
 * builds the intervals each link must consider, and a backward pass intersects their
 * availabilities, starting from the final point.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    internal sealed class AddDelaysEvaluator : LinkDelayEvaluator
    {
        private List<LinkDelayEvaluator> m_evaluators;

        public override bool IsThreadSafe
        {
            get
            {
                return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators);
            }
        }

        public override bool IsTimeVarying
        {
            get
            {
                return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_evaluators);
            }
        }

        /// <summary>
        /// Links must be given in chain order, each touching the object the previous one ended at.
        /// For example, from initial A, link A→B matches its transmitter, so the reception offset
        /// is added and the walk moves to B. A next link C→B then matches its receiver, so the
        /// transmission offset is added and the walk moves to C. A link touching neither end
        /// throws.
        /// </summary>
        public AddDelaysEvaluator(EvaluatorGroup group, IServiceProvider initial, IEnumerable<IServiceProvider> links)
        {
            m_evaluators = new List<LinkDelayEvaluator>();

            IServiceProvider currentCenter = initial;
            foreach (IServiceProvider link in links)
            {
                ILinkService currentLink = link.GetService(typeof(ILinkService)) as ILinkService;
                if (currentLink == null)
                {
                    throw new ServiceNotAvailableException(typeof(ILinkService), link);
                }
                if (object.ReferenceEquals(currentCenter, currentLink.Transmitter))
                {
                    m_evaluators.Add(currentLink.GetOffsetToReceptionTimeEvaluator(group));
                    currentCenter = currentLink.Receiver;
                }
                else if (object.ReferenceEquals(currentCenter, currentLink.Receiver))
                {
                    m_evaluators.Add(currentLink.GetOffsetToTransmissionTimeEvaluator(group));
                    currentCenter = currentLink.Transmitter;
                }
                else
                {
                    throw new InvalidOperationException(CoreLocalization.InvalidLinkChain);
                }
            }
        }


        private AddDelaysEvaluator(AddDelaysEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The list is copied so the clone owns its own list, and its entries are then remapped
            // through the copy context.
            m_evaluators = new List<LinkDelayEvaluator>(existingInstance.m_evaluators);

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Order matters because each delay is sampled at the date plus the earlier delays. If the
        /// first link gives 2 s at t and the second gives 3 s at t+2 s, the result is 5 s.
        /// </summary>
        public override Duration Evaluate(JulianDate date)
        {
            Duration total = new Duration();
            foreach (LinkDelayEvaluator evaluator in m_evaluators)
            {
                total = total.Add(evaluator.Evaluate(date.Add(total)));
            }

            return total;
        }

        public override Duration EvaluateAndRemember(JulianDate date)
        {
            Duration total = new Duration();
            foreach (LinkDelayEvaluator evaluator in m_evaluators)
            {
                total = total.Add(evaluator.EvaluateAndRemember(date.Add(total)));
            }

            return total;
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            EvaluatorHelper.UpdateCollectionReferences(m_evaluators, context);
        }

        public override IEvaluator GetCachingWrapper()
        {
            return this;
        }

        /// <summary>
        /// Each link before the last must be available at its shifted time, and its delay is then
        /// added. The last link only needs an availability check, since no later time depends on
        /// its delay. An empty chain counts as available.
        /// </summary>
        public override bool IsAvailable(JulianDate date)
        {
            Duration total = new Duration();
            for (int i = 0; i < m_evaluators.Count - 1; i++) // we do every evaluator except the last one
            {
                LinkDelayEvaluator evaluator = m_evaluators[i];
                JulianDate time = date.Add(total);
                if (!evaluator.IsAvailable(time))
                {
                    return false;
                }
                total = total.Add(evaluator.Evaluate(date.Add(total)));
            }

            return m_evaluators.Count == 0 || m_evaluators[m_evaluators.Count - 1].IsAvailable(date.Add(total));
        }

        public override TimeIntervalCollection GetAvailability(TimeIntervalCollection consideredIntervals, TimeIntervalCollection finalPointAvailability)
        {
            if (m_evaluators.Count == 0)
            {
                // With no links, the final-point availability is returned unchanged, and this may
                // be null when called from GetAvailabilityIntervals.
                return finalPointAvailability;
            }

            // Entry i holds the intervals that link i must consider.
            TimeIntervalCollection[] cummulativeIntervalLists = new TimeIntervalCollection[m_evaluators.Count];
            cummulativeIntervalLists[0] = consideredIntervals;

            TimeIntervalCollection currentIntervals = consideredIntervals;
            for (int i = 0; i < m_evaluators.Count - 1; i++) // we do every evaluator except the last one
            {
                LinkDelayEvaluator evaluator = m_evaluators[i];
                // A link's considered intervals are cut to where it is available. The result is
                // passed through AdjustIntervals to become the next link's considered set.
                currentIntervals = evaluator.GetAvailabilityIntervals(currentIntervals).Intersect(currentIntervals);

                currentIntervals = evaluator.AdjustIntervals(currentIntervals, true);
                cummulativeIntervalLists[i + 1] = currentIntervals;
            }

            currentIntervals = finalPointAvailability;
            // The backward pass narrows availability from the last link to the first. Each link
            // receives its considered set and the availability carried back from later links.
            for (int i = m_evaluators.Count - 1; i >= 0; i--)
            {
                LinkDelayEvaluator evaluator = m_evaluators[i];
                TimeIntervalCollection newIntervals = evaluator.GetAvailability(cummulativeIntervalLists[i], currentIntervals);
                if (newIntervals == null)
                {
                    // A null result is read as no restriction, so the intersection keeps the
                    // current intervals.
                    newIntervals = TimeIntervalCollection.Infinite;
                }
                currentIntervals = newIntervals.Intersect(currentIntervals);
            }
            
            return currentIntervals;
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return GetAvailability(consideredIntervals, null);
        }

        public override object Clone(CopyContext context)
        {
            return new AddDelaysEvaluator(this, context);
        }

        /// <summary>
        /// The contained evaluators are disposed along with this one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (LinkDelayEvaluator evaluator in m_evaluators)
                {
                    evaluator.Dispose();
                }
            }
        }
    }
}
