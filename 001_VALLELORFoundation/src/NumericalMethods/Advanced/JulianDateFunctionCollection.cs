using System.Collections.ObjectModel;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Manages a set of function details attached to a single explorer.
	/// </summary>
	/// <remarks>Functions added to or removed from this collection are associated with or
	/// disassociated from the owning explorer.</remarks>
	public class JulianDateFunctionCollection : Collection<JulianDateFunctionDetails>
	{
		/// <summary>
		/// The owning explorer. It is assigned to items on insert or replace and cleared on remove
		/// or clear.
		/// </summary>
		private JulianDateFunctionExplorer m_explorer;

		internal JulianDateFunctionCollection(JulianDateFunctionExplorer explorer)
		{
			m_explorer = explorer;
		}

		public JulianDateFunctionDetails Add(JulianDateSimpleFunction function, double threshold)
		{
			JulianDateFunctionDetails newFunction = new JulianDateFunctionDetails(function);
			newFunction.Explorer = m_explorer;
			newFunction.Thresholds.Add(threshold);
			// base.Add goes through InsertItem, which also assigns the explorer.
			base.Add(newFunction);
			return newFunction;
		}

		public JulianDateFunctionDetails Add(JulianDateSimpleFunction function)
		{
			JulianDateFunctionDetails newFunction = new JulianDateFunctionDetails(function);
			newFunction.Explorer = m_explorer;
			base.Add(newFunction);
			return newFunction;
		}

		protected override void InsertItem(int index, JulianDateFunctionDetails item)
		{
			base.InsertItem(index, item);

			item.Explorer = m_explorer;
		}

		protected override void ClearItems()
		{
			// Unassociate references to this collection before clearing it out.
			foreach (JulianDateFunctionDetails function in this)
			{
				function.Explorer = null;
			}

			base.ClearItems();
		}

		protected override void RemoveItem(int index)
		{
			// The item is captured before removal because afterwards the index refers to a
			// different item.
			JulianDateFunctionDetails item = this[index];

			base.RemoveItem(index);

			if (item != null)
			{
				item.Explorer = null;
			}
		}

		protected override void SetItem(int index, JulianDateFunctionDetails item)
		{
			base.SetItem(index, item);

			item.Explorer = m_explorer;
		}
	}
}
