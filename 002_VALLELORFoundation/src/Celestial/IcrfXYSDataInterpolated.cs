using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using System.IO;
using System.Globalization;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Parses raw IAU 2006 CIP data, and interpolates X, Y, and s
    /// </summary>
    internal class IcrfXYSDataInterpolated : IThreadAware, ICloneWithContext
    {
        private JulianDate m_epoch;
        private JulianDate m_lastDate;
        private IcrfXYSInterpolator m_interpolator;
        private int m_numberOfPoints;

        public JulianDate ReferenceEpoch { get { return m_epoch; } }
        public JulianDate LastDate { get { return m_lastDate; } }
        public bool IsThreadSafe { get { return m_interpolator.IsThreadSafe; } }

        private void ParseIcrfXYSData(StreamReader sr)
        {
            int interpolationOrder = 9;
            JulianDate epoch = TimeConstants.J2000;
            double stepSize = 0.0;
            int numPoints = 0;

            // First read the header data
            string currentLine = sr.ReadLine();
            // The header ends at the first line containing "BEGIN TABLE". Without that line,
            // ReadLine returns null and the loop throws. Keys and values must be separated by a
            // single space, since this split keeps empty entries. Unknown keys are ignored, and
            // missing ones keep the defaults above: order 9, epoch J2000, step and point count 0.
            while (!currentLine.Contains("BEGIN TABLE"))
            {
                string[] splitLine = currentLine.Split(' ');
                switch (splitLine[0])
                {
                    case "INTERP_ORDER":
                        interpolationOrder = Int32.Parse(splitLine[1], CultureInfo.InvariantCulture);
                        break;
                    case "REFEPOCH_JED":
                        epoch = new JulianDate(double.Parse(splitLine[1],
                            CultureInfo.InvariantCulture), TimeStandard.TerrestrialTime);
                        break;
                    case "STEPSIZE":
                        stepSize = Double.Parse(splitLine[1], CultureInfo.InvariantCulture);
                        break;
                    case "NUM_POINTS":
                        numPoints = Int32.Parse(splitLine[1], CultureInfo.InvariantCulture);
                        break;
                    default:
                        break;
                }
                currentLine = sr.ReadLine();
            }


            // Read the data and convert arsecs to radians
            currentLine = sr.ReadLine();
            // Rows are stored interleaved as X, Y and s, so row n occupies indices 3n to 3n+2; row
            // 2 fills 6, 7 and 8. The array is sized from NUM_POINTS, so that key must appear in
            // the header, and the table may not hold more rows than it states.
            double[] xyTable = new double[numPoints * 3];
            int dataPoint = 0;
            char[] splitChar = new char[] { ' ' };
            // Data values may be separated by runs of spaces because empty entries are removed
            // here. The table must end with a line containing "END TABLE".
            while (!currentLine.Contains("END TABLE"))
            {
                string[] splitLine = currentLine.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);

                int index = dataPoint * 3;
                xyTable[index] = Double.Parse(splitLine[0], CultureInfo.InvariantCulture) * Constants.RadiansPerArcSecond;
                xyTable[index + 1] = Double.Parse(splitLine[1], CultureInfo.InvariantCulture) * Constants.RadiansPerArcSecond;
                xyTable[index + 2] = Double.Parse(splitLine[2], CultureInfo.InvariantCulture) * Constants.RadiansPerArcSecond;
                dataPoint++;

                currentLine = sr.ReadLine();
            }

            // Create the last date
            m_numberOfPoints = numPoints;
            m_epoch = epoch;
            // The last date is the epoch plus numPoints steps, in days. For example, 1000 points
            // at a step of 1 gives epoch + 1000 days.
            m_lastDate = m_epoch.AddDays(numPoints * stepSize);

            // Create the interpolator
            m_interpolator = new IcrfXYSInterpolator(xyTable, interpolationOrder, stepSize, numPoints);
        }

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        public IcrfXYSDataInterpolated()
        {
            // Read the data from file
            using (StreamReader sr = 
                new StreamReader(Celestial.IcrfData.EmbeddedData.IAU2006_XYS))
            {
                ParseIcrfXYSData(sr);
            }
        }

        /// <summary>
        /// Copy constructor for a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">An existing instance to be copied.</param>
        /// <param name="context">Context for copying this IcrfXYSDataInterpolated.</param>
        protected IcrfXYSDataInterpolated(IcrfXYSDataInterpolated existingInstance, CopyContext context)
        {
            // The mapping is registered first, so references back to this instance resolved
            // through the context lead to the copy.
            context.AddObjectMapping(existingInstance, this);

            m_epoch = existingInstance.m_epoch;
            m_interpolator = context.UpdateReference(existingInstance.m_interpolator);
            m_numberOfPoints = existingInstance.m_numberOfPoints;
            m_lastDate = existingInstance.m_lastDate;
        }

        /// <summary>
        /// Computes interpolated XYS value
        /// </summary>
        /// <param name="date">The <see cref="VALLELOR.Foundation.Time.JulianDate"/> to compute</param>
        /// <returns>Array of double - interpolated X, Y, S values in radians</returns>
        public double[] InterpolateXYS(JulianDate date)
        {
            // Both ends are exclusive. The epoch itself, LastDate and any date outside them throw
            // ArgumentOutOfRangeException.
            if (date > m_epoch && date < LastDate)
            {
                Duration days = date.Subtract(m_epoch);
                return m_interpolator.Interpolate(days);
            }
            throw new ArgumentOutOfRangeException("date");
        }

        /// <summary>
        /// Computes the interpolated XYS value
        /// </summary>
        /// <param name="date">The <see cref="VALLELOR.Foundation.Time.JulianDate"/> to compute</param>
        /// <returns>The interpolated XYS value</returns>
        public double[] ComputeXYS(JulianDate date)
        {
            return InterpolateXYS(date);
        }

        #region ICloneable implementation
        /// <summary>
        /// Creates a new object as a copy of the current instance.
        /// </summary>
        /// <param name="context">Context for copying an IcrfXYSDataInterpolated.</param>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone(CopyContext context)
        {
            return new IcrfXYSDataInterpolated(this, context);
        }
        #endregion ICloneable implementation

        internal class IcrfXYSInterpolator : IThreadAware, ICloneWithContext
        {
            double[] m_xTable;
            double[] m_yTable;
            int m_order; //order of the interpolator
            int m_numberOfPoints; // total points read in to the file
            double m_stepsize;
            double[] m_denomArray;

            /// <summary>
            /// Tables and denominators are written only during construction, and Interpolate
            /// allocates its own work arrays on each call.
            /// </summary>
            public bool IsThreadSafe { get { return true; } }

            public IcrfXYSInterpolator(double[] xys, int order, double stepsize, int numPoints)
            {
                m_yTable = xys;
                m_order = order;
                m_stepsize = stepsize;
                m_numberOfPoints = numPoints;

                //construct X table
                m_xTable = new double[order + 1];
                for (int i = 0; i <= order; i++)
                {
                    m_xTable[i] = i * stepsize;
                }

                InitializeWorkArray(order, stepsize);
            }

            /// <summary>
            /// Constructs a new instance
            /// </summary>
            /// <param name="existingInstance">The <see cref="IcrfXYSDataInterpolated.IcrfXYSInterpolator"/> to clone</param>
            /// <param name="context">The <see cref="VALLELOR.Foundation.Infrastructure.CopyContext"/> used for copy</param>
            internal IcrfXYSInterpolator(IcrfXYSInterpolator existingInstance, CopyContext context)
            {
                context.AddObjectMapping(existingInstance, this);
                // The arrays are shared with the existing instance rather than copied; nothing
                // writes to them after construction.
                m_yTable = existingInstance.m_yTable;
                m_xTable = existingInstance.m_xTable;
                m_order = existingInstance.m_order;
                m_stepsize = existingInstance.m_stepsize;
                m_numberOfPoints = existingInstance.m_numberOfPoints;
                m_denomArray = existingInstance.m_denomArray;
            }

            /// <summary>
            /// For equally spaced nodes, the product over j != i of (x_i - x_j) equals h^order
            /// times the product of (i - j). For order 2 and h 1 the products are 2, -1 and 2. They
            /// are stored as the reciprocals 0.5, -1 and 0.5, so interpolation multiplies instead
            /// of divides.
            /// </summary>
            private void InitializeWorkArray(int order, double indepStep)
            {
                m_denomArray = new double[order + 1];

                double denom = Math.Pow(indepStep, (double)(order));
                for (int i = 0; i <= order; i++)
                {
                    m_denomArray[i] = denom;
                    for (int j = 0; j <= order; j++)
                    {
                        if (j != i)
                        {
                            m_denomArray[i] = m_denomArray[i] * (i - j);
                        }
                    }
                    m_denomArray[i] = 1.0 / m_denomArray[i];
                }
            }

            /// <summary>
            /// Computes interpolated value at given time 
            /// </summary>
            /// <param name="daysFromEpoch">time to compute X, Y, S</param>
            /// <returns>interpolated value</returns>
            public double[] Interpolate(Duration daysFromEpoch)
            {
                // We're assuming the node points are equidistant date values
                int dataStride = 3,
                    indx0 = 0,
                    indx1 = m_numberOfPoints - 1;

                double centralOffset = GetIndicesFromCenter(daysFromEpoch,
                    ref indx0, ref indx1);
                return InterpolateData(centralOffset, (indx0 * dataStride));
            }

            /// <summary>
            /// Narrows firstIndex and lastIndex to the interpolation window, then returns the
            /// date's offset in days from the window's first node. For 500.3 days, a first node of
            /// 496 and a step of 1, the offset is 4.3.
            /// </summary>
            private double GetIndicesFromCenter(Duration days, ref int firstIndex,
                ref int lastIndex)
            {
                // This is derived from Stumpff NAIF routine 
                // Determines the indices of the X array that we use to
                // construct our interpolation polynomial
                int intOrder = m_order;
                // The window of order + 1 nodes starts order/2 before the node at or below the
                // date and is shifted to stay inside the table. With order 9, step 1 and 1000
                // points: 500.3 days gives nodes 496 to 505, 2.5 days gives 0 to 9, and 998.5 days
                // gives 990 to 999.
                int cPoint = (int)Math.Floor((days.TotalDays) / m_stepsize);
                int workSpan = lastIndex - firstIndex + 1;
                if (workSpan >= (intOrder + 1))
                {
                    int n2 = cPoint - (intOrder / 2);
                    if (n2 < firstIndex)
                    {
                        n2 = firstIndex;
                    }
                    int n3 = n2 + intOrder;
                    if (n3 > lastIndex)
                    {
                        n3 = lastIndex;
                        n2 = n3 - intOrder;
                        if (n2 < firstIndex)
                        {
                            n2 = firstIndex;
                        }
                    }
                    firstIndex = n2;
                    lastIndex = n3;
                }

                // return distance in days from firstIndex to the date
                return days.Days - (firstIndex * m_stepsize) + (days.Seconds / TimeConstants.SecondsPerDay);
            }

            /// <summary>
            /// Lagrange form: each node's weight is the product of (x - x_m) over the other nodes,
            /// times its stored reciprocal denominator. The same weight is applied to the X, Y and
            /// s of that row. startIndex is the first node's row times 3, and dataOut starts at
            /// zero.
            /// </summary>
            private double[] InterpolateData(double x, int startIndex)
            {
                // Here we do the actual interpolation
                int numStrides = 3;
                double[] dataOut = new double[numStrides];
                double[] term1Array = new double[m_order + 1];
                double[] term2Array = new double[m_order + 1];

                for (int i = 0; i <= m_order; i++)
                {
                    term1Array[i] = x - m_xTable[i];
                }

                for (int j = 0; j <= m_order; j++)
                {
                    term2Array[j] = 1.0;

                    for (int m = 0; m <= m_order; m++)
                    {
                        if (m != j)
                        {
                            term2Array[j] *= term1Array[m];
                        }
                    }
                    term2Array[j] *= m_denomArray[j];
                    int l = 0;
                    int p = startIndex + (numStrides * j);
                    while (l < numStrides)
                    {
                        dataOut[l] += term2Array[j] * m_yTable[p];
                        l++;
                        p++;
                    }
                }
                return dataOut;
            }

            #region ICloneable implementation
            /// <summary>
            /// Creates a new object as a copy of the current instance.
            /// </summary>
            /// <param name="context">Context for copying an IcrfXYSInterpolator.</param>
            /// <returns>A new object that is a copy of this instance.</returns>
            public object Clone(CopyContext context)
            {
                return new IcrfXYSInterpolator(this, context);
            }
            #endregion ICloneable implementation
        }
    }
}
