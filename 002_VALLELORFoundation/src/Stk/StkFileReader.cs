using System;
using System.Collections.Generic;
using System.IO;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Reads STK files (.so, etc) from a <see cref="TextReader" />.
    /// </summary>
    /// <remarks>
    /// <para>To support .SO files with multiple segments:</para>
    /// <code language="cs">
    /// StkFileReader reader = new StkFileReader(source);
    /// reader.AddHandler("SolarSystem", new StkFileReader.Handler(CreateSolarSystem{T}));
    /// reader.AddHandler("Ephemeris", new StkFileReader.Handler(CreateEphemeris));
    /// reader.AddHandler("AttitudeTimeArray", new StkFileReader.Handler(CreateAttitudeTimeArray));
    /// while (!EndOfStream)
    /// {
    ///     reader.Read();
    /// }
    /// </code>
    /// <para>To support .SO files with hierarchy of blocks:</para>
    /// <code language="cs">
    /// StkFileReader reader = new StkFileReader(source);
    /// reader.AddHandler("ModelData", new StkFileReader.Handler(CreateModelData));
    /// reader.AddHandler("Mesh", new StkFileReader.Handler(CreateMesh));
    /// reader.AddHandler("Material", new StkFileReader.Handler(CreateMaterial));
    /// while (!EndOfStream)
    /// {
    ///     reader.ReadFile();
    /// }
    /// </code>
    /// </remarks>
    internal class StkFileReader
    {
        /// <summary>
        /// Raised with the block name when Read meets a BEGIN whose name has no block reader
        /// registered, just before the block is read through a fresh reader with no handlers.
        /// </summary>
        public delegate void BlockCallback(string blockName);
        /// <summary>
        /// Signature for block handlers used by ReadFile: the trimmed line plus its parsed tag and
        /// data, called once for every data line inside a block.
        /// </summary>
        public delegate void Handler(string line, StkTagDataPair tagDataPair);
        public delegate void LineCallback(string line, StkTagDataPair tagDataPair);

        /// <summary>
        /// Returns the key of the first pair whose value equals s exactly (ordinal,
        /// case-sensitive); with duplicate values the earliest entry in the list wins.
        /// </summary>
        static public T GetFileVersion<T>(List<KeyValuePair<T, string>> mapping, string s, T unknown)
        {
            int index = mapping.FindIndex(pair => (pair.Value == s));
            if (index != -1)
            {
                return mapping[index].Key;
            }
            // If we don't find the correct mapping in the list we return unknown.
            return unknown;
        }



        private TextReader m_reader;
        private Dictionary<string, Handler> m_blockHandlers;
        private Handler m_defaultHandler;
        /// <summary>
        /// Nested readers keyed by block name, case-insensitive; each shares m_reader, so reading a
        /// block advances this reader's position too.
        /// </summary>
        private readonly Dictionary<string, StkFileReader> m_blockReaders;
        private readonly Dictionary<string, LineCallback> m_propertyHandlers;
        /// <summary>
        /// Holds at most one line pushed back by Unread; GetNextLine hands it out before touching
        /// m_reader again.
        /// </summary>
        private string m_unreadLine;

        public event LineCallback LineRead;
        public event LineCallback LineNotRecognized;
        public event BlockCallback BlockNotRecognized;

        /// <summary>
        /// Initializes a new instance of the <see cref="StkFileReader" /> class.
        /// </summary>
        /// <param name="reader">The reader to use.</param>
        public StkFileReader(TextReader reader)
        {
            m_reader = reader;
            m_blockHandlers = new Dictionary<string, Handler>(StringComparer.InvariantCultureIgnoreCase);
            m_blockReaders = new Dictionary<string, StkFileReader>(StringComparer.InvariantCultureIgnoreCase);
            m_propertyHandlers = new Dictionary<string, LineCallback>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Adds the handler to use when the specified block in the .STK file is encountered.
        /// </summary>
        /// <param name="blockName">The block name to handle.</param>
        /// <param name="handler">The handler.</param>
        /// <remarks>The handler also becomes the default handler, which is used until it is replaced by another
        /// call to <see cref="AddHandler(string, Handler)" />.</remarks>
        public StkFileReader AddHandler(string blockName, Handler handler)
        {
            // Dictionary.Add throws on a duplicate block name, compared case-insensitively, so
            // each block can be registered only once.
            m_blockHandlers.Add(blockName, handler);
            // The last handler added becomes the fallback for ReadFile, including the outermost
            // block when it has no handler of its own.
            m_defaultHandler = handler;
            return this;
        }

        /// <summary>
        /// Adds the block reader.
        /// </summary>
        /// <param name="blockName">Name of the block.</param>
        /// <returns>The new block reader.</returns>
        public StkFileReader AddBlockReader(string blockName)
        {
            // The child reads from the same TextReader as its parent but has its own handler
            // tables and its own pushed-back line.
            StkFileReader blockReader = new StkFileReader(m_reader);
            m_blockReaders.Add(blockName, blockReader);
            return blockReader;
        }

        /// <summary>
        /// Adds the property handler.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="handler">The handler.</param>
        public void AddPropertyHandler(string propertyName, LineCallback handler)
        {
            m_propertyHandlers.Add(propertyName, handler);
        }

        /// <summary>
        /// Unreads the specified line.
        /// </summary>
        /// <param name="line">The line.</param>
        public void Unread(string line)
        {
            // Only one line can be pushed back; a second Unread before the first is consumed
            // throws rather than silently replacing it.
            if (m_unreadLine != null)
            {
                throw new InvalidOperationException(ModelsLocalization.OnlyOneLineCanBeUnread);
            }
            m_unreadLine = line;
        }

        /// <summary>
        /// Reads the .STK file using previous specified custom handlers.
        /// </summary>
        public void Read()
        {
            // A null block name marks the top level, where any END line is an error.
            Read(null);
        }

        private string GetNextLine()
        {
            string line;
            if (m_unreadLine != null)
            {
                line = m_unreadLine;
                m_unreadLine = null;
            }
            else
            {
                line = m_reader.ReadLine();
            }
            return line;
        }

        /// <summary>
        /// Reads the .STK file using previous specified custom handlers.
        /// </summary>
        /// <param name="blockName">Name of the block.</param>
        private void Read(string blockName)
        {
            string line;
            // A null line means end of stream; a nested Read that reaches it returns normally, so
            // an unclosed block is not reported here.
            while ((line = GetNextLine()) != null)
            {
                line = line.Trim();

                // Nothing to read
                if (line.Length == 0)
                {
                    continue;
                }

                // Process the remainder
                StkTagDataPair tagDataPair = StkFileFormatters.FormatTagDataPair(line);

                // This is a comment so just continue
                if (tagDataPair.Tag.StartsWith("#", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                // Version check
                else if (tagDataPair.Tag.StartsWith(StkFileHelper.VersionPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    LineCallback handler;
                    if (!m_propertyHandlers.TryGetValue(StkFileHelper.VersionPrefix, out handler))
                    {
                        OnLineNotRecognized(line, tagDataPair);
                    }
                    else
                    {
                        handler.Invoke(line, tagDataPair);
                    }
                    continue;
                }

                // Raise the event that a new line has been read
                OnLineRead(line, tagDataPair);

                // BEGIN hands control to the child reader until its matching END, so the lines of
                // a block never reach this reader's property handlers.
                if (tagDataPair.Tag.Equals(StkFileHelper.STK_BEGIN, StringComparison.InvariantCultureIgnoreCase))
                {
                    StkFileReader blockReader;
                    if (!m_blockReaders.TryGetValue(tagDataPair.Data, out blockReader))
                    {
                        OnBlockNotRecognized(tagDataPair.Data);
                        // An unknown block is still read through a throwaway reader, so its lines
                        // are consumed and its END is checked for a matching name.
                        blockReader = new StkFileReader(m_reader);
                    }
                    blockReader.Read(tagDataPair.Data);
                }
                else if (tagDataPair.Tag.Equals(StkFileHelper.STK_END, StringComparison.InvariantCultureIgnoreCase))
                {
                    // END is accepted only when its name matches this reader's block,
                    // case-insensitively; at top level, or with a different name, it throws.
                    if (blockName != null && blockName.Equals(tagDataPair.Data, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                    throw new InvalidDataException(string.Format(ModelsLocalization.UnexpectedEndOfBlockFound, tagDataPair.Data));
                }
                else
                {
                    LineCallback handler;
                    if (!m_propertyHandlers.TryGetValue(tagDataPair.Tag, out handler))
                    {
                        OnLineNotRecognized(line, tagDataPair);
                        // The continue has no effect, since nothing follows in the loop; an
                        // unhandled property is reported and reading goes on.
                        continue;
                    }
                    handler.Invoke(line, tagDataPair);
                }
            }
        }

        /// <summary>
        /// Reads the file.
        /// </summary>
        public void ReadFile()
        {
            // Starts empty, not null, so the first BEGIN pushes it; the empty name on the bottom
            // of the stack marks the top level.
            string currentBlockName = string.Empty;
            Stack<string> blockNameStack = new Stack<string>();
            Stack<Handler> handlerStack = new Stack<Handler>();

            Handler currentHandler = m_defaultHandler;
            // The installed default at the top level; on entering a block, the handler chosen so
            // far becomes the fallback for blocks nested inside it.
            Handler defaultHandler = m_defaultHandler;

            if (currentHandler == null)
            {
                throw new InvalidOperationException(ModelsLocalization.NoHandlerInstalled);
            }

            string line;
            while ((line = m_reader.ReadLine()) != null)
            {
                line = line.Trim();

                // Nothing to read
                if (line.Length == 0)
                {
                    continue;
                }

                // Process the remainder
                StkTagDataPair tagDataPair = StkFileFormatters.FormatTagDataPair(line);

                // This is a comment so just continue
                if (tagDataPair.Tag.StartsWith("#", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Version check
                if (tagDataPair.Tag.StartsWith(StkFileHelper.VersionPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Version lines are skipped here entirely; no property handler or event sees
                    // them.
                    continue;
                }

                // Block Begin or End?
                if (tagDataPair.Tag.Equals(StkFileHelper.STK_BEGIN, StringComparison.InvariantCultureIgnoreCase) ||
                    tagDataPair.Tag.Equals(StkFileHelper.STK_END, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Start of a block. Push the previous block to the stack, save it so we can reset when we pop it.
                    if (tagDataPair.Tag.Equals(StkFileHelper.STK_BEGIN, StringComparison.InvariantCultureIgnoreCase) &&
                        currentBlockName != null)
                    {
                        // Name and fallback are pushed together and popped together, so the two
                        // stacks always have the same depth.
                        blockNameStack.Push(currentBlockName);
                        handlerStack.Push(defaultHandler);
                        defaultHandler = currentHandler;
                        currentBlockName = tagDataPair.Data;
                    }
                    // End of block - reset to the handler and name saved on the stack
                    else if (tagDataPair.Tag.Equals(StkFileHelper.STK_END, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Make sure we were expecting to finish this block and that we are in a block
                        if (!currentBlockName.Equals(tagDataPair.Data, StringComparison.InvariantCultureIgnoreCase) ||
                             blockNameStack.Count == 0)
                        {
                            throw new ArgumentException(ModelsLocalization.StkFileInvalidNoMatchStartEnd);
                        }

                        currentBlockName = blockNameStack.Pop();
                        defaultHandler = handlerStack.Pop();
                    }

                    // Lookup what handler to use based on the block we are in
                    Handler handler;
                    // The lookup also runs after END. After closing back to the top level, the
                    // empty name is not found, so the handler drops to the saved fallback, which
                    // is the installed default there.
                    if (m_blockHandlers.TryGetValue(currentBlockName, out handler))
                    {
                        currentHandler = handler;
                    }
                    else
                    {
                        currentHandler = defaultHandler;
                    }
                }
                else
                {
                    // If we encounter data when we don't know what block we are in, raise an error.
                    // All data has to be in a block.
                    if (String.IsNullOrEmpty(currentBlockName))
                    {
                        throw new ArgumentException(ModelsLocalization.StkFileInvalidStartConfiguration);
                    }

                    currentHandler(line, tagDataPair);
                }
            }

            // We ended in the wrong place.
            if (blockNameStack.Count != 0)
            {
                throw new ArgumentException(ModelsLocalization.StkFileInvalidNoMatchStartEnd);
            }
        }

        private void OnLineRead(string line, StkTagDataPair tagDataPair)
        {
            // The delegate is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null reference.
            LineCallback callback = LineRead;
            if (callback != null)
            {
                callback(line, tagDataPair);
            }
        }

        private void OnLineNotRecognized(string line, StkTagDataPair tagDataPair)
        {
            LineCallback callback = LineNotRecognized;
            if (callback != null)
            {
                callback(line, tagDataPair);
            }
        }

        private void OnBlockNotRecognized(string blockName)
        {
            BlockCallback callback = BlockNotRecognized;
            if (callback != null)
            {
                callback(blockName);
            }
        }
    }
}
