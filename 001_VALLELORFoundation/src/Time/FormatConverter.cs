using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Converts a value into the given target format.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <typeparam name="TFormat">The type of the format.</typeparam>
    /// <param name="value">The value to convert.</param>
    /// <param name="targetFormat">The format to convert to.</param>
    /// <returns>The converted value.</returns>
    public delegate TValue FormatConversionCallback<TValue, TFormat>(TValue value, TFormat targetFormat);

    /// <summary>
    /// Tries to convert a value into the given target format, reporting failure instead of throwing.
    /// </summary>
    public delegate bool TryFormatConversionCallback<TValue, TFormat>(TValue value, TFormat targetFormat, out TValue result);

    /// <summary>
    /// Holds direct conversions between pairs of formats and converts a value between any two formats
    /// by chaining them along the path with the fewest steps.
    /// </summary>
    /// <typeparam name="TValue">The type of the values converted.</typeparam>
    /// <typeparam name="TFormat">The type of the formats.</typeparam>
    public class FormatConverter<TValue, TFormat> where TFormat : class, IIndexedFormat
    {
        private sealed class Conversion
        {
            public TFormat Target;
            public FormatConversionCallback<TValue, TFormat> Callback;
            public TryFormatConversionCallback<TValue, TFormat> TryCallback;
        }

        private readonly object m_lock = new object();
        // Direct conversions: source index -> (target index -> conversion).
        private readonly Dictionary<int, Dictionary<int, Conversion>> m_conversions = new Dictionary<int, Dictionary<int, Conversion>>();
        // Shortest paths already found; null marks a pair with no path. Cleared on every registration.
        private readonly Dictionary<long, Conversion[]> m_paths = new Dictionary<long, Conversion[]>();

        /// <summary>
        /// Registers a direct conversion from one format to another, replacing any existing one.
        /// </summary>
        public void RegisterConversion(TFormat from, TFormat to, FormatConversionCallback<TValue, TFormat> conversion)
        {
            RegisterConversion(from, to, conversion, null);
        }

        /// <summary>
        /// Registers a direct conversion with a callback that <see cref="TryConvert"/> uses to report failure.
        /// </summary>
        public void RegisterConversion(TFormat from, TFormat to, FormatConversionCallback<TValue, TFormat> conversion,
                                       TryFormatConversionCallback<TValue, TFormat> tryConversion)
        {
            if (from.Index == to.Index)
                throw new ArgumentException(CoreLocalization.RegisterConversionBetweenSameType);

            lock (m_lock)
            {
                Dictionary<int, Conversion> targets;
                if (!m_conversions.TryGetValue(from.Index, out targets))
                {
                    targets = new Dictionary<int, Conversion>();
                    m_conversions.Add(from.Index, targets);
                }
                targets[to.Index] = new Conversion { Target = to, Callback = conversion, TryCallback = tryConversion };
                m_paths.Clear();
            }
        }

        /// <summary>
        /// Gets the callback of the direct conversion from one format to another, or null if none is registered.
        /// </summary>
        public FormatConversionCallback<TValue, TFormat> GetConversionCallback(TFormat from, TFormat to)
        {
            lock (m_lock)
            {
                Dictionary<int, Conversion> targets;
                Conversion conversion;
                if (m_conversions.TryGetValue(from.Index, out targets) && targets.TryGetValue(to.Index, out conversion))
                    return conversion.Callback;
                return null;
            }
        }

        /// <summary>
        /// Gets the number of direct conversions needed to go from one format to another:
        /// 0 for the same format, <see cref="int.MaxValue"/> when there is no path.
        /// </summary>
        public int GetConversionDistance(TFormat from, TFormat to)
        {
            if (from.Index == to.Index)
                return 0;
            Conversion[] path = GetPath(from, to);
            return path == null ? int.MaxValue : path.Length;
        }

        /// <summary>
        /// Converts a value from one format to another.
        /// </summary>
        /// <exception cref="InvalidOperationException">No chain of conversions joins the formats.</exception>
        public TValue Convert(TFormat from, TFormat to, TValue value)
        {
            if (from.Index == to.Index)
                return value;
            Conversion[] path = GetPath(from, to);
            if (path == null)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, CoreLocalization.NoConversionDefined, from, to));
            foreach (Conversion step in path)
            {
                value = step.Callback(value, step.Target);
            }
            return value;
        }

        /// <summary>
        /// Tries to convert a value from one format to another; false when no path exists or a step fails.
        /// </summary>
        public bool TryConvert(TFormat from, TFormat to, TValue value, out TValue result)
        {
            result = value;
            if (from.Index == to.Index)
                return true;
            Conversion[] path = GetPath(from, to);
            if (path == null)
            {
                result = default(TValue);
                return false;
            }
            foreach (Conversion step in path)
            {
                if (step.TryCallback != null)
                {
                    if (!step.TryCallback(result, step.Target, out result))
                        return false;
                }
                else
                {
                    result = step.Callback(result, step.Target);
                }
            }
            return true;
        }

        /// <summary>
        /// Finds (breadth first) the shortest chain of direct conversions between two formats, or null.
        /// </summary>
        private Conversion[] GetPath(TFormat from, TFormat to)
        {
            long key = ((long)from.Index << 32) | (uint)to.Index;
            lock (m_lock)
            {
                Conversion[] path;
                if (m_paths.TryGetValue(key, out path))
                    return path;

                Dictionary<int, KeyValuePair<int, Conversion>> reachedFrom = new Dictionary<int, KeyValuePair<int, Conversion>>();
                Queue<int> queue = new Queue<int>();
                queue.Enqueue(from.Index);
                reachedFrom[from.Index] = new KeyValuePair<int, Conversion>(-1, null);
                while (queue.Count > 0 && !reachedFrom.ContainsKey(to.Index))
                {
                    int current = queue.Dequeue();
                    Dictionary<int, Conversion> targets;
                    if (!m_conversions.TryGetValue(current, out targets))
                        continue;
                    foreach (KeyValuePair<int, Conversion> pair in targets)
                    {
                        if (reachedFrom.ContainsKey(pair.Key))
                            continue;
                        reachedFrom[pair.Key] = new KeyValuePair<int, Conversion>(current, pair.Value);
                        queue.Enqueue(pair.Key);
                    }
                }

                if (reachedFrom.ContainsKey(to.Index))
                {
                    List<Conversion> steps = new List<Conversion>();
                    for (int index = to.Index; index != from.Index; index = reachedFrom[index].Key)
                    {
                        steps.Add(reachedFrom[index].Value);
                    }
                    steps.Reverse();
                    path = steps.ToArray();
                }
                m_paths[key] = path;
                return path;
            }
        }
    }
}
