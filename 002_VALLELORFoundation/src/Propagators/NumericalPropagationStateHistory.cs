using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
	/// <summary>
	/// A historical collection of date-stamped propagation states.
	/// </summary>
	public class NumericalPropagationStateHistory
	{
		private IList<JulianDate> m_times;
		private IList<double[]> m_states;
		private IList<NumericalIntegrationInformation> m_info;
		private PropagationStateConverter m_converter;

		/// <summary>
		/// Gets a list of instants at which states were recorded.
		/// </summary>
		public IList<JulianDate> Times
		{
			get { return m_times; }
		}

		/// <summary>
		/// Gets a list of states, corresponding to the dates in <see cref="Times"/>.
		/// </summary>
		public IList<double[]> States
		{
			get { return m_states; }
		}

		/// <summary>
		/// Gets the integration information, which comes from custom update on the numerical propagator.  Is null is none was provided.
		/// </summary>
		public IList<NumericalIntegrationInformation> IntegrationInformation
		{
			get { return m_info; }
		}

		/// <summary>
		/// Gets the count of history items in the collection.
		/// </summary>
		public int Count
		{
			get { return m_times.Count; }
		}

		/// <summary>
		/// Create a history object from another one or more history objects.
		/// </summary>
		/// <param name="converter">The class which understands how to turn state histories into date-motion collections</param>
		/// <param name="otherCollections">Other collections that serve as the base state history for this one.</param>
		/// <param name="includeIntegrationInfo">whether or not to include the <see cref="IntegrationInformation"/> in the state history collection.</param>
		public NumericalPropagationStateHistory(PropagationStateConverter converter, bool includeIntegrationInfo, params NumericalPropagationStateHistory[] otherCollections)
		{
			m_converter = converter;
			m_times = new List<JulianDate>();
			m_states = new List<double[]>();
			if (includeIntegrationInfo)
			{
				m_info = new List<NumericalIntegrationInformation>();
			}

			// Collections are appended in the order given. A sample dated identically to the last
			// recorded one replaces that row's state, and its info when info is kept, rather than
			// adding a row, so the later collection wins at a shared boundary.
			for (int collectionIndex = 0; collectionIndex < otherCollections.Length; ++collectionIndex)
			{
				for (int i = 0; i < otherCollections[collectionIndex].Times.Count; ++i)
				{
					// Only the last recorded entry is checked, so equal dates that are not
					// adjacent are both kept.
					if (m_times.Count > 0)
					{
						if (m_times[m_times.Count - 1].IsIdentical(otherCollections[collectionIndex].Times[i]))
						{
							// If the integrator hits a constraint that triggers a stop, it lets 2 consecutive states come at the same date.
							// In this case, we avoid recording two time-coincident states, and just override the last one.
							if (includeIntegrationInfo)
							{
								m_states[m_states.Count - 1] = otherCollections[collectionIndex].States[i];
								// A source without integration info contributes a null entry,
								// which keeps the info list the same length as the time list.
								m_info[m_info.Count - 1] = otherCollections[collectionIndex].IntegrationInformation == null
								                          	? null
								                          	: otherCollections[collectionIndex].IntegrationInformation[i];
							}
							else
							{
								m_states[m_states.Count - 1] = otherCollections[collectionIndex].States[i];
							}
							continue;
						}
					}

					if (includeIntegrationInfo)
					{
						Add(otherCollections[collectionIndex].Times[i], otherCollections[collectionIndex].States[i],
							otherCollections[collectionIndex].IntegrationInformation == null
								? null
								: otherCollections[collectionIndex].IntegrationInformation[i]);
					}
					else
					{
						Add(otherCollections[collectionIndex].Times[i], otherCollections[collectionIndex].States[i]);
					}
				}
			}
		}

		/// <summary>
		/// Create a history object based on an existing time and state list
		/// </summary>
		/// <param name="times">List of times</param>
		/// <param name="states">List of states</param>
		/// <param name="integrationInfo">Additional integration information to add at each state and time</param>
		/// <param name="converter">The class which understands how to turn state histories into date-motion collections</param>
		public NumericalPropagationStateHistory(IList<JulianDate> times, IList<double[]> states, IList<NumericalIntegrationInformation> integrationInfo, PropagationStateConverter converter)
		{
			// The lists are kept by reference, not copied, so Add and Remove change the caller's
			// lists. A null info list means info is never recorded.
			m_times = times;
			m_states = states;
			m_info = integrationInfo;
			m_converter = converter;
		}

		/// <summary>
		/// Add a state to the history
		/// </summary>
		/// <param name="time">The time when the state occurs</param>
		/// <param name="state">The state</param>
		public void Add(JulianDate time, double[] state)
		{
			Add(time, state, null);
		}

		/// <summary>
		/// Add a state to the history
		/// </summary>
		/// <param name="time">The time when the state occurs</param>
		/// <param name="state">The state</param>
		/// <param name="info">Integration information for the data point</param>
		public void Add(JulianDate time, double[] state, NumericalIntegrationInformation info)
		{
			m_times.Add(time);
			m_states.Add(state);
			// With no info list, the info argument is dropped; times and states stay aligned
			// regardless.
			if (m_info != null)
			{
				m_info.Add(info);
			}
		}

		/// <summary>
		/// Insert a state at a given position in the collection
		/// </summary>
		/// <param name="index">The index to insert the state info</param>
		/// <param name="time">Time to insert</param>
		/// <param name="state">State to insert</param>
		/// <param name="info">Information to insert</param>
		public void Insert(int index, JulianDate time, double[] state, NumericalIntegrationInformation info)
		{
			m_times.Insert(index, time);
			m_states.Insert(index, state);
			if (m_info != null)
			{
				m_info.Insert(index, info);
			}
		}

		/// <summary>
		/// Remove a state from the history
		/// </summary>
		public void Remove(JulianDate time)
		{
			// Only the first entry equal to the time is removed; a time that is not present is
			// ignored.
			int index = m_times.IndexOf(time);
			if (index >= 0)
				RemoveAt(index);
		}

		/// <summary>
		/// Remove a state from the history
		/// </summary>
		public void RemoveAt(int index)
		{
			// All lists are removed at the same index so that entries stay aligned across them.
			m_times.RemoveAt(index);
			m_states.RemoveAt(index);
			if (m_info != null)
			{
				m_info.RemoveAt(index);
			}
		}

		/// <summary>
		/// Gets a date motion collection of a specific type from this state history.
		/// </summary>
		/// <typeparam name="T">The type of the date motion collection</typeparam>
		/// <param name="id">The id to give the date motion collecion</param>
		/// <returns>The date motion collection of the requested type</returns>
		public DateMotionCollection<T> GetDateMotionCollection<T>(String id)
		{
			// Only times and states reach the converter; integration info is not passed on.
			return m_converter.GetDateMotionCollection<T>(id, m_times, m_states);
		}
	}
}
