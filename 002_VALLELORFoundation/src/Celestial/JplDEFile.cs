using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
   /// <summary>
   /// Class for opening and evaluating the quantities contained in Jet Propulsion Laboratories planetary ephemerides (DE) files.
   /// </summary>
   /// <remarks>
   ///  DE files are marked for specific bodies (e.g. planets, the moon, nutation, etc) that can be evaluated using the <see cref="GetEvaluator(JplDEDataIndex)"/> function.
   ///  JPL DE files can be obtained from ftp://ssd.jpl.nasa.gov/pub/eph/planets/.
   /// </remarks>
   public class JplDEFile : DefinitionalObject
   {
      /// <summary>
      /// Initializes a new instance of the JplDEFile class that uses a FileStream as its backing.
      /// </summary>
      /// <param name="fileName">A JplDEFile disk file.</param>
      /// <exception cref="ArgumentNullException">fileName is a null reference.</exception>
      /// <exception cref="ArgumentException">The fileName is an empty string or does not exist.</exception>
      public JplDEFile(string fileName) : this(new FileStreamFactory(fileName, FileMode.Open, FileAccess.Read))
      {
      }

      /// <summary>
      /// Initializes a new instance of the JplDEFile class that uses a stream produced by a streamFactory as its backing.
      /// </summary>
      /// <param name="streamFactory">The object that generates the stream.</param>
      public JplDEFile(StreamFactory streamFactory)
      {
         // The factory is kept so every evaluator can open its own stream later; the stream opened
         // here is closed when construction ends.
         m_streamFactory = streamFactory;

         using (BinaryReader reader = new BinaryReader(streamFactory.OpenStream()))
         {
            m_titles = new string[MAX_TITLES];
            for (int i = 0; i < MAX_TITLES; ++i)
               m_titles[i] = ReadString(reader, MAX_TITLE_LENGTH);

            string[] constantNames = new string[MAX_CONSTANTS];
            for (int i = 0; i < MAX_CONSTANTS; ++i)
               constantNames[i] = ReadString(reader, MAX_CONSTANT_NAME_LENGTH);

            // Coverage start and end are stored as JED values in barycentric dynamical time.
            m_initialEpoch = JedToJulianDate(reader.ReadDouble());
            m_finalEpoch = JedToJulianDate(reader.ReadDouble());
            m_daysPerBlock = reader.ReadDouble();

            int constantsCount = reader.ReadInt32();
            // Two doubles follow the constant count and are read only to advance past them.
            reader.ReadDouble();
            reader.ReadDouble();

            for (int i = 0; i < 12; ++i)
            {
               // File offsets are one-based; subtracting 1 makes them zero-based array indices.
               m_indices[i].firstCoefficient = reader.ReadInt32() - 1;
               m_indices[i].numCoefficientsPerCoord = reader.ReadInt32();
               m_indices[i].numCoefficientSets = reader.ReadInt32();
            }

            // One integer between the first 12 index triples and the 13th is read only to advance
            // past it.
            reader.ReadInt32();

            m_indices[12].firstCoefficient = reader.ReadInt32() - 1;
            m_indices[12].numCoefficientsPerCoord = reader.ReadInt32();
            m_indices[12].numCoefficientSets = reader.ReadInt32();

            int index = 0;
            // Finds the populated entry whose coefficients start last; its end marks the end of
            // the data in a block.
            for (int i = 0; i < 13; ++i)
            {
               if (m_indices[i].numCoefficientsPerCoord > 0) 
               {
                  if (m_indices[i].firstCoefficient > m_indices[index].firstCoefficient)
                     index = i;
               }
            }

            int numberOfCoordinates = 3;
            // Entry 11 has two coordinates rather than three, which changes how far its
            // coefficients extend.
            if (index == 11)
               numberOfCoordinates = 2;

            // Block length in doubles is the last entry's start plus its sets times coefficients
            // times coordinates; start 800 with 14 coefficients, 2 sets and 3 coordinates gives
            // 884.
            m_doublesPerBlock = m_indices[index].firstCoefficient + m_indices[index].numCoefficientsPerCoord * m_indices[index].numCoefficientSets * numberOfCoordinates;
            // Each value is an 8-byte double.
            m_blockSize = m_doublesPerBlock * 8;
            // Constant values sit at the start of the second header block, one block length into
            // the stream.
            reader.BaseStream.Seek(m_blockSize, SeekOrigin.Begin);

            // Only the first constantsCount names are used; a repeated name keeps the later value.
            for (int i = 0; i < constantsCount; ++i)
               m_constants[constantNames[i]] = reader.ReadDouble();

            // Counts whole blocks including both header blocks; a trailing partial block is
            // ignored.
            m_numberOfBlocks = (int)(reader.BaseStream.Length / m_blockSize);
         }
      }

      /// <summary>
      /// Initializes a new instance of this class by copying from an existing instance.
      /// </summary>
      /// <param name="existingInstance">The existing instance to copy data from.</param>
      /// <param name="context">The context to use when copying.</param>
      protected
      JplDEFile(JplDEFile existingInstance, CopyContext context)
         : base(existingInstance, context)
      {
         m_blockSize = existingInstance.m_blockSize;
         m_constants = context.UpdateReference(existingInstance.m_constants);
         m_daysPerBlock = existingInstance.m_daysPerBlock;
         m_doublesPerBlock = existingInstance.m_doublesPerBlock;
         m_finalEpoch = existingInstance.m_finalEpoch;
         m_indices = context.UpdateReference(existingInstance.m_indices);
         m_initialEpoch = existingInstance.m_initialEpoch;
         m_numberOfBlocks = existingInstance.m_numberOfBlocks;
         m_streamFactory = context.UpdateReference(existingInstance.m_streamFactory);
         m_titles = context.UpdateReference(existingInstance.m_titles);
      }

      /// <summary>
      /// Creates a new object that is a copy of the current instance.
      /// </summary>
      /// <param name="context">The context to use when copying.</param>
      /// <returns>
      /// A new object that is a copy of this instance.
      /// </returns>
      public override object
      Clone(CopyContext context)
      {
         return new JplDEFile(this, context);
      }


      /// <summary>
      /// Enumerates over all dependencies of the object.
      /// </summary>
      /// <param name="enumerator">The dependency enumerator.</param>
      public override void
      EnumerateDependencies(DependencyEnumerator enumerator)
      {
      }

      /// <summary>
      /// Computes a hash code based upon the object's data, or its state if it cannot change.
      /// </summary>
      /// <returns>Current hash code of this definition.</returns>
      protected override int
      ComputeCurrentDefinitionHashCode()
      {
         // Seeded with a constant and built from the same fields CheckForSameDefinition compares,
         // so equal definitions hash alike.
         return HashCode.Combine
         (
             -1889996758,
             m_blockSize.GetHashCode(),
             GetDictionaryHashCode(m_constants),
             m_doublesPerBlock.GetHashCode(),
             m_daysPerBlock.GetHashCode(),
             m_finalEpoch.GetHashCode(),
             GetCollectionHashCode(m_indices),
             m_initialEpoch.GetHashCode(),
             m_numberOfBlocks.GetHashCode(),
             GetDefinitionHashCode(m_streamFactory),
             GetCollectionHashCode(m_titles)
         );
      }

      /// <summary>
      /// Checks to see if this instance is an identical definition to the provided other instance.
      /// </summary>
      /// <param name="other"> The other definition to compare with.</param>
      /// <returns>True if the definitions are the same, false</returns>
      /// <remarks>This function should not compare the object's data as is done in == implementations. It
      /// is used for comparing the definition of an object, which can only come from properties and their values,
      /// as well as any constructors. The return value should be true if and only if the string returned
      /// from ToString() are identical for both, and CommonName produce the same string.</remarks>
      protected override bool
      CheckForSameDefinition(DefinitionalObject other)
      {
         JplDEFile otherDEFile = other as JplDEFile;
         return
             otherDEFile != null &&
             m_blockSize == otherDEFile.m_blockSize &&
             DictionaryItemsAreSameDefinition(m_constants, otherDEFile.m_constants) &&
             m_daysPerBlock == otherDEFile.m_daysPerBlock &&
             m_doublesPerBlock == otherDEFile.m_doublesPerBlock &&
             m_finalEpoch.IsIdentical(otherDEFile.m_finalEpoch) &&
             CollectionItemsAreSameDefinition(m_indices, otherDEFile.m_indices) &&
             m_initialEpoch.IsIdentical(otherDEFile.m_initialEpoch) &&
             m_numberOfBlocks == otherDEFile.m_numberOfBlocks &&
             AreSameDefinition(m_streamFactory, otherDEFile.m_streamFactory) &&
             CollectionItemsAreSameDefinition(m_titles, otherDEFile.m_titles);
      }

      /// <summary>
      /// Gets the titles of this ephemeris file.
      /// </summary>
      /// <value>The titles of this ephemeris file.</value>
      public ReadOnlyCollection<string> Titles
      {
         // Wraps the array each time, so callers cannot replace titles but see the same underlying
         // strings.
         get { return new ReadOnlyCollection<string>(m_titles); }
      }

      /// <summary>
      /// Gets the names of the constants available in this file.
      /// </summary>
      /// <value>The names of the constants in this file, usable with <see cref="GetConstantValue"/>.</value>
      public IEnumerable<string> Constants
      {
         get 
         {         
            foreach (string key in m_constants.Keys)
               yield return key;
         }
      }

      /// <summary>
      /// Gets the epoch at which this ephemeris begins.
      /// </summary>
      /// <value>The date at which coefficients become available.</value>
      public JulianDate InitialEpoch
      {
         get { return m_initialEpoch; }
      }

      /// <summary>
      /// Gets the last available date for the ephemeris.
      /// </summary>
      /// <value>The date after which coefficients are not available.</value>
      public JulianDate FinalEpoch
      {
         get { return m_finalEpoch; }
      }

      /// <summary>
      /// Gets the number of days covered by each block of coefficients.
      /// </summary>
      /// <value>The days per block.</value>
      public double DaysPerBlock
      {
         get { return m_daysPerBlock; }
      }

      /// <summary>
      /// Gets the value of the specified constant.
      /// </summary>
      /// <param name="name">Constant name.</param>
      /// <returns>The value of the constant.</returns>
      public double
      GetConstantValue(string name)
      {
         // An unknown name throws KeyNotFoundException from the dictionary.
         return m_constants[name];
      }

      /// <summary>
      /// Gets an evaluator for the specified celestial body.
      /// </summary>
      /// <param name="index">The index of the body for which to retrieve an evaluator.</param>
      /// <returns>A new instance of the evaluator for coefficients in this ephemeris.</returns>
      public JplDEFileEvaluator
      GetEvaluator(JplDEDataIndex index)
      {
         // The temporary group lives only for this call, so the evaluator shares nothing with
         // evaluators from other calls.
         using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            return GetEvaluator(index, group);
      }

      /// <summary>
      /// Gets an evaluator for the specified celestial body in the provided evaluator group.
      /// </summary>
      /// <param name="index">The index of the body for which to retrieve an evaluator.</param>
      /// <param name="group">The provider of cached evaluators.</param>
      /// <returns>A new instance of the evaluator for coefficients in this ephemeris.</returns>
      public JplDEFileEvaluator
      GetEvaluator(JplDEDataIndex index, EvaluatorGroup group)
      {
         if (group == null)
            throw new ArgumentNullException("group");

         // The group may hand back an evaluator already built for the same index instead of
         // calling CreateEvaluator again.
         return group.CreateEvaluator<JplDEFileEvaluator, JplDEDataIndex>(CreateEvaluator, index);
      }

      private JplDEFileEvaluator
      CreateEvaluator(EvaluatorGroup group, JplDEDataIndex index)
      {
         int coordinates = 3;
         // Nutation data has two coordinates, matching the special case for entry 11 in the
         // constructor.
         if (index == JplDEDataIndex.Nutation)
            coordinates = 2;

         int firstCoefficient = m_indices[(int)index].firstCoefficient;
         int numCoefficientsPerCoord = m_indices[(int)index].numCoefficientsPerCoord;
         int numCoefficientSets = m_indices[(int)index].numCoefficientSets;

         TimeInterval interval = new TimeInterval(m_initialEpoch, m_finalEpoch);
         // Every evaluator gets the whole file's coverage and opens its own stream, so evaluators
         // do not share a file position.
         return new JplDEFileEvaluatorImplementation(m_streamFactory, interval, m_doublesPerBlock, m_blockSize, m_daysPerBlock, coordinates, firstCoefficient, numCoefficientsPerCoord, numCoefficientSets, m_numberOfBlocks);
      }

      /// <summary>
      /// Converts a julian ephemeris day (JED) value into a JulianDate.
      /// </summary>
      /// <param name="jed">The JED.</param>
      /// <returns>The equivalent JulianDate.</returns>
      public static JulianDate
      JedToJulianDate(double jed)
      {
         return new JulianDate(jed, TimeStandard.BarycentricDynamicalTime);
      }

      /// <summary>
      /// Converts a JulianDate into a julian ephemeris day (JED) value.
      /// </summary>
      /// <param name="epoch">The epoch.</param>
      /// <returns>The equivalent julian ephemeris day.</returns>
      public static double
      JulianDateToJed(JulianDate epoch)
      {
         epoch = epoch.ToTimeStandard(TimeStandard.BarycentricDynamicalTime);
         return epoch.TotalDays;
      }

      private static string ReadString(BinaryReader reader, int fieldLength)
      {
         byte[] stringBytes = reader.ReadBytes(fieldLength);
         // Fields are space-padded to fixed width; Trim removes the padding.
         return System.Text.Encoding.UTF8.GetString(stringBytes, 0, stringBytes.Length).Trim();
      }

      #region Fields

      private struct Index
      {
         public int firstCoefficient;
         public int numCoefficientsPerCoord;
         public int numCoefficientSets;
      }

      private const int MAX_CONSTANTS = 400;
      private const int MAX_CONSTANT_NAME_LENGTH = 6;
      private const int MAX_TITLES = 3;
      private const int MAX_TITLE_LENGTH = 84;
      private StreamFactory m_streamFactory;
      private int m_doublesPerBlock;
      private int m_blockSize;
      private string[] m_titles;
      private JulianDate m_initialEpoch;
      private JulianDate m_finalEpoch;
      private double m_daysPerBlock;
      private Index[] m_indices = new Index[13];
      private Dictionary<string, double> m_constants = new Dictionary<string, double>();
      private int m_numberOfBlocks;
      #endregion
   }
}
