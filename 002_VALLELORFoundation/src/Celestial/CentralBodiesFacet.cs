using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents the facet used to store the instance of bodies that should be used
    /// by all usage in a given calculation context.
    /// </summary>
    public class CentralBodiesFacet : CalculationContextFacet, IEnumerable<CentralBody>
    {
        private SolarSystemBarycenter m_solarSystemBarycenter;
        private SunCentralBody m_sun;
        private EarthCentralBody m_earth;
        private MoonCentralBody m_moon;

        /// <summary>
        /// Gets the solar system bary center central body.
        /// </summary>
        public SolarSystemBarycenter SolarSystemBarycenter
        {
            get
            {
                if (m_solarSystemBarycenter == null)
                    Interlocked.CompareExchange(ref m_solarSystemBarycenter, new SolarSystemBarycenter(), null);

                return m_solarSystemBarycenter;
            }
        }

        /// <summary>
        /// Gets the sun central body.
        /// </summary>
        public SunCentralBody Sun
        {
            get
            {
                if (m_sun == null)
                    Interlocked.CompareExchange(ref m_sun, new SunCentralBody(), null);

                return m_sun;
            }
        }

        /// <summary>
        /// Gets the moon central body.
        /// </summary>
        public MoonCentralBody Moon
        {
            get
            {
                if (m_moon == null)
                    Interlocked.CompareExchange(ref m_moon, new MoonCentralBody(), null);

                return m_moon;
            }
        }

        /// <summary>
        /// Gets the Earth central body.
        /// </summary>
        public EarthCentralBody Earth
        {
            get
            {
                if (m_earth == null)
                    Interlocked.CompareExchange(ref m_earth, new EarthCentralBody(), null);

                return m_earth;
            }
        }

        /// <summary>
        /// Gets whether an instance of this facet can be accessed by multiple threads at once.
        /// </summary>
        public override bool IsThreadSafe
        {
            get { return true; }
        }
        /// <summary>
        /// Gets an instance of the central body facet from the current context, creating and
        /// adding one if necessary.
        /// </summary>
        /// <returns>
        /// An instance of the central body facet from the current context.
        /// </returns>
        public static CentralBodiesFacet GetFromContext()
        {
            // This returns null when the context has no facet under this ID yet.
            var facet = (CentralBodiesFacet)CalculationContext.Instance.GetFacet(s_facetID);
            if (facet == null)
            {
                facet = new CentralBodiesFacet();
                // Registering makes later calls in the same context return this same facet. Two
                // threads that both find none may each create and register one.
                facet.UseInCurrentContext();
            }
            return facet;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodiesFacet"/> class.
        /// </summary>
        public CentralBodiesFacet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodiesFacet"/> class
        /// as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to use to initialize this instance.</param>
        /// <param name="context">The <see cref="CopyContext"/> used during this copy operation.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="existingInstance"/> is <see langword="null"/>.
        /// </exception>
        protected CentralBodiesFacet(CentralBodiesFacet existingInstance, CopyContext context)
            :
                base(existingInstance, context)
        {
            if (existingInstance == null)
                throw new ArgumentNullException("existingInstance");
            // A body never accessed is still null here and stays null in the copy; it is created
            // lazily on first use.
            m_solarSystemBarycenter = context.UpdateReference(existingInstance.m_solarSystemBarycenter);
            m_sun = context.UpdateReference(existingInstance.m_sun);
            m_earth = context.UpdateReference(existingInstance.m_earth);
            m_moon = context.UpdateReference(existingInstance.m_moon);
        }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new CentralBodiesFacet(this, context);
        }

        /// <summary>
        /// Overridden from CalculationContextFacet.  Use the central body facet for the default
        /// context.
        /// </summary>
        public override void UseInCurrentContext()
        {
            CalculationContext.Instance.AddFacet(s_facetID, this);
        }

        /// <summary>
        /// Gets the <see cref="CentralBody">central body</see> with the specified name.
        /// </summary>
        /// <param name="name">The name of the central body to find.  This is
        /// equivalent to the value of <see cref="GeometricEntity.Name"/> or
        /// <see cref="ReferenceFrame.GetName()"/>.</param>
        /// <returns>The central body with the specified name, or <see langword="null"/>
        /// if there is no central body with that name.</returns>
        public CentralBody GetByName(string name)
        {
            // The checks run in the order Earth, Sun, Moon, so the first match wins if two bodies
            // share a name. Each check also forces that body into existence.
            if (name == Earth.Name) return Earth;
            if (name == Sun.Name) return Sun;
            if (name == Moon.Name) return Moon;
            return null;
        }
        /// <summary>
        /// Returns the enumeration of <see cref="CentralBody"/> that represents the gravity
        /// of the given point at the given date. The <see cref="CentralBody"/> is determined
        /// by looking at the <see cref="ReferenceFrame.Origin"/> property at the given <paramref name="date"/>
        /// recursively until it finds one of <see cref="Earth"/>, <see cref="Moon"/> or <see cref="Sun"/>.
        /// If the Origin does not have a value or chain of <see cref="ReferenceFrame.Origin"/> properties
        /// never returns any of those three, null will be returned. The chain of <see cref="ReferenceFrame.Origin"/>
        /// will be traced back to whatever the root object, which may cause evaluation of the <see cref="ReferenceFrame.Origin"/>
        /// property for an unrelated object at the given <paramref name="date"/> and as such, that point will need to
        /// be available at the given <paramref name="date"/>.
        /// </summary>
        /// <param name="date">The date at the <paramref name="point"/>'s <see cref="ReferenceFrame">reference frames</see>
        /// should be followed.</param>
        /// <param name="point">The point to start with and follow <see cref="ReferenceFrame.Origin"/> links from.</param>
        /// <returns>The central body based on the center of mass.</returns>
        public CentralBody GetCentralBodyOfPoint(JulianDate date, Point point)
        {
            while (point != null)
            {
                // Points are matched by definition rather than by reference, so a separately made
                // JplDECenterOfMassPoint for a body still matches.
                if (DefinitionalObject.AreSameDefinition(point, Earth.CenterOfMassPoint)) return Earth;
                if (DefinitionalObject.AreSameDefinition(point, Sun.CenterOfMassPoint)) return Sun;
                if (DefinitionalObject.AreSameDefinition(point, Moon.CenterOfMassPoint)) return Moon;

                // The frame is looked up at the given date, so the same point can lead to
                // different bodies at different dates.
                TimeInterval<ReferenceFrame> interval =
                    point.GetEvaluator().DefinedInIntervals.FindIntervalContainingDate(date);
                // A date outside every defined interval ends the search with null.
                if (interval == null)
                {
                    point = null;
                }
                else
                {
                    ReferenceFrame referenceFrame = interval.Data;
                    if (referenceFrame == null)
                    {
                        point = null;
                    }
                    else
                    {
                        // This climbs one level through the frame's origin. A cycle of origins
                        // that never reaches one of the three bodies would loop forever.
                        point = referenceFrame.Origin;
                    }
                }
            }
            return null;
        }

        #region Support for IEnumerable

        /// <summary>
        /// Returns an enumerator that can be used to iterate through all of the
        /// central bodies in a collection.
        /// </summary>
        /// <returns>
        /// An enumerator over the central bodies in the collection.
        /// </returns>
        public IEnumerator<CentralBody> GetEnumerator()
        {
            // The order is Earth, Sun, Moon, the same order GetByName checks them in; the
            // barycenter is not included.
            yield return Earth;
            yield return Sun;
            yield return Moon;
        }

        /// <summary>
        /// Returns an enumerator that can be used to iterate through all
        /// of the central bodies in a collection.  This method is implicitly
        /// implemented as part of the <see cref="IEnumerable"/> interface.
        /// </summary>
        /// <returns>
        /// An enumerator that iterates through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Support for IEnumerable
        #region Fields
        /// <summary>
        /// The ID is taken once per process, so every context stores this facet under the same key.
        /// </summary>
        private static int s_facetID = CalculationContext.GetNextFacetId();
        #endregion
    }
}
