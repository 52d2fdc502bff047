using System;
using System.Collections.Generic;
using System.IO;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
   /// <summary>
   /// Evaluator implementation. This type should be derived from to implement
   /// specific evaluators of the type.
   /// </summary>
   internal class JplDEFileEvaluatorImplementation : JplDEFileEvaluator
   {
      /// <summary>
      /// Constructs an instance of JplDEFileEvaluator.
      /// </summary>
      /// <param name="streamFactory">The file.</param>
      /// <param name="interval">The interval.</param>
      /// <param name="doublesPerBlock">The doubles per block.</param>
      /// <param name="blockSize">Size of the block.</param>
      /// <param name="daysPerBlock">The days per block.</param>
      /// <param name="numberOfCoordinates">The number of coordinates.</param>
      /// <param name="firstCoefficient">The first coefficient.</param>
      /// <param name="numberOfCoefficientsPerCoordinate">The number of coefficients per coordinate.</param>
      /// <param name="numberOfCoefficientSets">The number of coefficient sets.</param>
      /// <param name="numberOfBlocks">The number of blocks.</param>
      internal
      JplDEFileEvaluatorImplementation(StreamFactory streamFactory, TimeInterval interval, int doublesPerBlock, int blockSize, double daysPerBlock, int numberOfCoordinates, int firstCoefficient, int numberOfCoefficientsPerCoordinate, int numberOfCoefficientSets, int numberOfBlocks)
      {
         m_streamFactory = streamFactory;
         // Stored in barycentric dynamical time because the block start dates read from the file
         // are in that standard; all later day arithmetic assumes it.
         m_interval = interval.ToTimeStandard(s_jplStandard);
         // Length of the coverage in days, used to reject dates after the stop instant.
         m_intervalTotalDays = m_interval.Start.DaysDifference(m_interval.Stop);
         m_doublesPerBlock =
            doublesPerBlock;
         m_blockSize =
            blockSize;
         m_daysPerBlock =
            daysPerBlock;
         m_numberOfCoordinates =
            numberOfCoordinates;
         m_firstCoefficient =
            firstCoefficient;
         m_numberOfCoefficientsPerCoordinate =
            numberOfCoefficientsPerCoordinate;
         m_numberOfCoefficientSets =
            numberOfCoefficientSets;
         m_numberOfDataBlocks =
            numberOfBlocks;
      }

      /// <summary>
      /// Constructs an instance of JplDEFileEvaluatorImplementation as a copy of the specified instance.
      /// </summary>
      /// <param name="existingInstance">An existing instance from which to copy.</param>
      /// <param name="context">The context to use when copying.</param>
      protected
      JplDEFileEvaluatorImplementation(JplDEFileEvaluatorImplementation existingInstance, CopyContext context)
         : base(existingInstance, context)
      {
         m_streamFactory = context.UpdateReference(existingInstance.m_streamFactory);
         m_interval = existingInstance.m_interval;
         m_intervalTotalDays = existingInstance.m_intervalTotalDays;
         m_doublesPerBlock = existingInstance.m_doublesPerBlock;
         m_blockSize = existingInstance.m_blockSize;
         m_daysPerBlock = existingInstance.m_daysPerBlock;
         m_numberOfCoordinates = existingInstance.m_numberOfCoordinates;
         m_firstCoefficient = existingInstance.m_firstCoefficient;
         m_numberOfCoefficientsPerCoordinate = existingInstance.m_numberOfCoefficientsPerCoordinate;
         m_numberOfCoefficientSets = existingInstance.m_numberOfCoefficientSets;
         m_numberOfDataBlocks = existingInstance.m_numberOfDataBlocks;
         m_lastBlockIndex = existingInstance.m_lastBlockIndex;
         m_lastBlockNum = existingInstance.m_lastBlockNum;
         // The block list and the polynomial list are copied separately and in the same order,
         // since an index into one must find the matching entry in the other.
         m_blockNums = new List<int>(existingInstance.m_blockNums);
         m_blockSize = existingInstance.m_blockSize;
         // Each polynomial is rebuilt so the copy can move X and FirstCoefficient without
         // disturbing the original's cached state.
         m_chebyshevPolynomials = existingInstance.m_chebyshevPolynomials.ConvertAll(x => new ChebyshevPolynomial(x.X, x.GetCoefficients(), x.FirstCoefficient, x.NumberOfCoefficients));
      }

      /// <summary>
      /// Updates the evaluator references held by this object using the reference-to-reference mapping in the specified copy context.
      /// </summary>
      /// <param name="context">The context that specifies the reference mapping.</param>
      public override void UpdateEvaluatorReferences(CopyContext context)
      {
      }

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources.
      /// </summary>
      /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The reader is opened lazily on the first block read, so it may still be null here.
            if (m_stream != null)
               m_stream.Close();
         }
      }

      #region IEvalutor requirements
      /// <summary>
      /// When implemented in a derived class, gets a value indicating whether this evaluator is thread safe.
      /// </summary>
      /// <value>
      /// True if this instance is thread safe; otherwise, false.
      /// </value>
      public override bool IsThreadSafe { get { return false; } }

      /// <summary>
      /// When implemented in a derived class, gets a value indicating whether this evaluator is time varying.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is time varying; otherwise, <c>false</c>.
      /// </value>
      public override bool IsTimeVarying { get { return true; } }

      /// <summary>
      /// Creates a new object that is a copy of the current instance.
      /// </summary>
      /// <param name="context">The context to use when copying.</param>
      /// <returns>A new object that is a copy of this instance.</returns>
      public override object Clone(CopyContext context)
      {
         return new JplDEFileEvaluatorImplementation(this, context);
      }

      /// <summary>
      /// Gets either the position of the body at the specified JulianDate.
      /// If the evaluator was constructed with additional information, this may return additional information,
      /// such as velocity, axes, or 6-DoF.
      /// </summary>
      /// <param name="date">The JulianDate to evaluate at.</param>
      /// <returns>At a minimum, this return the position.  Must be the length of m_numberOfCoordinates.</returns>
      public override double[]
      Evaluate(JulianDate date)
      {
         // Order 0 yields only the position row, one value per coordinate.
         return ComputeMotion(date, 0)[0];
      }

      /// <summary>
      /// Gets motion information at the specified date.
      /// </summary>
      /// <param name="date">The JulianDate to evaluate at.</param>
      /// <param name="order">The order of motion information to retrieve. For instance, 1 would yield position and velocity, 2
      /// would yield position, velocity and acceleration, etc. Orders above 3 are limited to 3.</param>
      /// <returns>Motion information at the desired order. The length of the Position item will be equal to m_numberOfCoordinates, and the remaining each next order item
      /// will be a single derivative higher from the previous entry.  For example, a 2 order motion object would contain position, velocity and acceleration.</returns>
      public override Motion<double[]>
      Evaluate(JulianDate date, int order)
      {
         return new Motion<double[]>(ComputeMotion(date, order));
      }


      private double[][] ComputeMotion(JulianDate date, int order)
      {
         // Converted first so the day differences below are taken in the same time standard as the
         // interval start.
         date = date.ToTimeStandard(s_jplStandard);

         const double SECONDS_PER_DAY = 86400.0;
         // Days and seconds are split to keep precision; for example day 10 at 43200 s from a
         // start of day 8 at 0 s gives 2.5 days.
         double daysSinceStart = date.Day - m_interval.Start.Day + (date.SecondsOfDay - m_interval.Start.SecondsOfDay) / SECONDS_PER_DAY;
         // Both ends are inclusive; anything outside the file's coverage throws rather than
         // extrapolating.
         if (daysSinceStart < 0.0 || daysSinceStart > m_intervalTotalDays)
            throw new ArgumentOutOfRangeException("date", ModelsLocalization.DateOutOfRange);

         // Truncation picks the block; with 32 days per block, 70.0 days gives block 2.
         int blockNum = (int) (daysSinceStart / m_daysPerBlock);

         ChebyshevPolynomial polynomial;
         if (blockNum != m_lastBlockNum)
         {
            // The highest block numbers are clamped down, so dates at the end of the coverage,
            // including the stop instant itself, use the last allowed block.
            if (blockNum >= m_numberOfDataBlocks - 2)
               blockNum = m_numberOfDataBlocks - 2 - 1;

            // Cached block number is set even when the block comes from the loaded list, so the
            // next call at the same block skips the search.
            m_lastBlockNum = blockNum;
            polynomial = null;
            for (int i = 0; i < m_blockNums.Count; ++i)
            {
               if (m_blockNums[i] == blockNum)
               {
                  polynomial = m_chebyshevPolynomials[i];
                  m_lastBlockIndex = i;
                  break;
               }
            }

            if (polynomial == null)
            {
               // The new entry's index is the list count before the Add below, which is where it
               // lands.
               m_lastBlockIndex = m_chebyshevPolynomials.Count;
               polynomial = new ChebyshevPolynomial();

               // Loaded blocks stay in memory for the evaluator's lifetime; the list only grows.
               double[] coefficients = ReadDataBlock(m_lastBlockNum);
               polynomial.SetCoefficients(coefficients);
               m_chebyshevPolynomials.Add(polynomial);
               m_blockNums.Add(blockNum);
            }
         }
         else 
            polynomial = m_chebyshevPolynomials[m_lastBlockIndex];

         double [] tempCoefficients = polynomial.GetCoefficients();
         const long lastItemIndex = 0;
         // The first double of each block holds its start date as a JED; day offsets inside the
         // block are measured from it.
         JulianDate lowerLimit = JplDEFile.JedToJulianDate(tempCoefficients[lastItemIndex]);

         double daysIntoBlock = date.Day - lowerLimit.Day + (date.SecondsOfDay - lowerLimit.SecondsOfDay) / SECONDS_PER_DAY;
         int numberOfCoordinates = m_numberOfCoordinates;
         int firstCoefficient = m_firstCoefficient;
         int numberOfCoefficientsPerCoordinate = m_numberOfCoefficientsPerCoordinate;
         int numberOfCoefficientSets = m_numberOfCoefficientSets;
         double subIntervalLength = m_daysPerBlock / numberOfCoefficientSets;
         // Each block is split into equal sub-intervals, each with its own coefficient set; with
         // 32 days and 4 sets, day 17.5 falls in sub-interval 2, and day 32 in the last one.
         int subIntervalIndex = Math.Min((int)(daysIntoBlock / subIntervalLength), numberOfCoefficientSets - 1);


         // Skips earlier sub-intervals, each holding coefficients-per-coordinate times coordinates
         // doubles.
         firstCoefficient += numberOfCoefficientsPerCoordinate * numberOfCoordinates * subIntervalIndex;

         double subIntervalStart = subIntervalIndex * subIntervalLength;
         double subIntervalDaysIntoBlock = daysIntoBlock - subIntervalStart;
         double subIntervalPosition = subIntervalDaysIntoBlock / subIntervalLength;
         // Maps the 0..1 position into -1..1, the domain of the Chebyshev polynomials; 0.25
         // becomes -0.5.
         subIntervalPosition = subIntervalPosition + subIntervalPosition - 1.0;

         // Assigned only on change, so unchanged values leave the polynomial's state untouched.
         if (polynomial.X != subIntervalPosition)
            polynomial.X = subIntervalPosition;

         if (polynomial.FirstCoefficient != firstCoefficient)
            polynomial.FirstCoefficient = firstCoefficient;
         if (polynomial.NumberOfCoefficients != numberOfCoefficientsPerCoordinate)
            polynomial.NumberOfCoefficients = numberOfCoefficientsPerCoordinate;

         // Derivatives beyond the third are not computed; higher requests return four rows.
         if (order > 3) order = 3;

         var data = new double[order + 1][];
         for (int i = 0; i <= order; ++i)
            data[i] = new double[numberOfCoordinates];

         for (int coordIndex = 0; coordIndex < numberOfCoordinates; ++coordIndex)
         {
            data[0][coordIndex] = polynomial.Value;
            if (order >= 1)
               data[1][coordIndex] = 2.0 * polynomial.FirstDerivative / subIntervalLength;
            if (order >= 2)
               data[2][coordIndex] = 4.0 * polynomial.SecondDerivative / subIntervalLength / subIntervalLength;
            if (order >= 3)
               data[3][coordIndex] = 8.0 * polynomial.ThirdDerivative / subIntervalLength / subIntervalLength / subIntervalLength;
            // Coefficients for successive coordinates sit back to back, so advancing by one
            // coordinate's count moves to the next one.
            polynomial.FirstCoefficient += polynomial.NumberOfCoefficients;
         }

         return data;
      }

      private double[] ReadDataBlock(int block)
      {
         if (m_stream == null)
            m_stream = new BinaryReader(m_streamFactory.OpenStream());

         // The first two blocks are header data, so data block 0 starts at 2 * blockSize bytes.
         long seekIndex = (long)(block + NUM_HEADER_BLOCKS) * m_blockSize;
         // Seeks from the start each time, because evaluations may jump between blocks in any
         // order.
         m_stream.BaseStream.Seek(seekIndex, SeekOrigin.Begin);

         double[] values = new double[m_doublesPerBlock];
         for (int i = 0; i < m_doublesPerBlock; ++i)
            values[i] = m_stream.ReadDouble();

         return values;
      }

      /// <summary>
      /// Gets the availability for this evaluator.  This is most often a single time interval, though it can return multiple
      /// intervals for evaluators that include multiple segments.
      /// </summary>
      /// <param name="consideredIntervals">Queries availability for only these intervals.</param>
      /// <returns>Intervals over which this evaluator can evaluate.</returns>
      public override TimeIntervalCollection
      GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
      {
         return new TimeIntervalCollection(m_interval);
      }

      /// <summary>
      /// Gets a value indicating whether this evaluator has information fro the date specified.
      /// </summary>
      /// <param name="date">The date for which to query availability.</param>
      /// <returns>True if this evaluator contains information for the specified date, false otherwise.</returns>
      public override bool
      IsAvailable(JulianDate date)
      {
         return m_interval.Contains(date);
      }

      /// <summary>
      /// Gets a caching wrapper around this evaluator.
      /// </summary>
      /// <returns>A new evaluator that caches the results of its wrapped evaluator.</returns>
      public override IEvaluator
      GetCachingWrapper()
      {
         return new CachingJplDEFileEvaluator(this);
      }
      #endregion

      private const int NUM_HEADER_BLOCKS = 2;
      private static readonly TimeStandard s_jplStandard = TimeStandard.BarycentricDynamicalTime;
      private StreamFactory m_streamFactory;
      private BinaryReader m_stream;
      private TimeInterval m_interval;
      private double m_intervalTotalDays;
      private int m_doublesPerBlock;
      private int m_blockSize;
      private double m_daysPerBlock;
      private int m_numberOfCoordinates;
      private int m_firstCoefficient;
      private int m_numberOfCoefficientsPerCoordinate;
      private int m_numberOfCoefficientSets;
      private int m_numberOfDataBlocks;
      private int m_lastBlockNum = -1;
      private int m_lastBlockIndex = -1;
      private List<ChebyshevPolynomial> m_chebyshevPolynomials = new List<ChebyshevPolynomial>();
      private List<int> m_blockNums = new List<int>();
   }
}
