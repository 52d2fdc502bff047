using System.IO;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Abstract class for use in opening streams to a persistent storage medium.
    /// </summary>
    public abstract class StreamFactory
    {
        /// <summary>
        /// Opens a new stream to this factories storage medium.
        /// </summary>
        /// <returns>A new open stream pointing to a storage medium.</returns>
        public abstract Stream OpenStream();
    }

    /// <summary>
    /// Implementation of StreamFactory that opens Files for object access through streams.
    /// </summary>
    public class FileStreamFactory : StreamFactory
    {
        /// <summary>
        /// This captures the constructor arguments, so every call opens a fresh FileStream with
        /// identical settings.
        /// </summary>
        private readonly OpenHandler m_openHandler;
        private delegate FileStream OpenHandler();

		#region Constructors
		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">The relative or absolute path to the file.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        public FileStreamFactory(string path, FileMode mode)
        {
            // The file is not opened by the constructor. Bad paths or modes throw only when
            // OpenStream runs, as FileNotFoundException or IOException.
            m_openHandler = () => new FileStream(path, mode);
        }

        /// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">The relative or absolute path to the file.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="access">A constant that determines how the file can be accessed by the FileStream object.</param>
        public FileStreamFactory(string path, FileMode mode, FileAccess access)
        {
            // With FileMode.CreateNew, a second OpenStream call fails because the first call
            // created the file. With FileMode.Create, each call truncates the file again.
            m_openHandler = () => new FileStream(path, mode, access);
        }

		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="access">A constant that determines how the file can be accessed by the FileStream object.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
		[CSToJavaExclude("Unsupported in Java.")]
        public FileStreamFactory(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The sharing mode applies to each stream opened. If an earlier stream from this
            // factory is still open and the sharing mode forbids it, the next open fails.
            m_openHandler = () => new FileStream(path, mode, access, share);
        }

		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="access">A constant that determines how the file can be accessed by the FileStream object.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
        /// <param name="bufferSize">Integer for the size of the buffer.</param>
		[CSToJavaExclude("Unsupported in Java.")]
        public FileStreamFactory(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
        {
            // FileStream rejects a buffer size of zero or less with ArgumentOutOfRangeException,
            // but only when the stream is opened, not here.
            m_openHandler = () => new FileStream(path, mode, access, share, bufferSize);
        }

		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="access">A constant that determines how the file can be accessed by the FileStream object.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
        /// <param name="bufferSize">Integer for the size of the buffer.</param>
        /// <param name="useAsync">true to indicate that the file system handle should be opened by using overlapped I/O,or false to use synchronous 
        /// I/O.</param>
		[CSToJavaExclude("Unsupported in Java.")]
        public FileStreamFactory(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync)
        {
            // The useAsync flag is passed through unchanged on every open, so all streams from
            // this factory share one I/O mode.
            m_openHandler = () => new FileStream(path, mode, access, share, bufferSize, useAsync);            
        }

		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="access">A constant that determines how the file can be accessed by the FileStream object.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
        /// <param name="bufferSize">Integer for the size of the buffer.</param>
        /// <param name="options">The FileOptions.</param>
		[CSToJavaExclude("Unsupported in Java.")]
        public FileStreamFactory(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            // Options such as DeleteOnClose apply to each opened stream. With DeleteOnClose, the
            // file is removed when that stream closes, so a later open with FileMode.Open would
            // not find it.
            m_openHandler = () => new FileStream(path, mode, access, share, bufferSize, options);
        }

		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="rights">File system rights that represent the access to the file.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
        /// <param name="bufferSize">Integer for the size of the buffer.</param>
        /// <param name="options">The FileOptions.</param>
		[CSToJavaExclude("Unsupported in Java.")]
        public FileStreamFactory(string path, FileMode mode, System.Security.AccessControl.FileSystemRights rights, FileShare share,
            int bufferSize, FileOptions options)
        {
            // This takes file system rights instead of FileAccess, using the .NET Framework
            // FileStream overload.
            m_openHandler = () => new FileStream(path, mode, rights, share, bufferSize, options);
        }

		/// <summary>
        /// Creates a new instance of FileStreamFactory for use with serializing objects to a file.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current FileStream object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="rights">File system rights that represent the access to the file.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
        /// <param name="bufferSize">Integer for the size of the buffer.</param>
        /// <param name="options">The FileOptions.</param>
        /// <param name="fileSecurity">FileSecurity that determines the access control for the FileStream.</param>
		[CSToJavaExclude("Unsupported in Java.")]
        public FileStreamFactory(string path, FileMode mode, System.Security.AccessControl.FileSystemRights rights, FileShare share,
            int bufferSize, FileOptions options, System.Security.AccessControl.FileSecurity fileSecurity)
        {
            // The access control in fileSecurity is applied when a file is created by an open. The
            // same FileSecurity object is used for every open.
            m_openHandler = () => new FileStream(path, mode, rights, share, bufferSize, options, fileSecurity);
        }
		#endregion

        /// <summary>
        /// Opens a new stream to this factories storage medium.
        /// </summary>
        /// <returns>A new open stream pointing to a storage medium.</returns>
        public override Stream OpenStream()
        {
            // Overriding OpenFileStream also changes what OpenStream returns.
            return OpenFileStream();
        }

        /// <summary>
        /// Opens a new file stream to this factories storage medium.
        /// </summary>
        /// <returns>A new open stream pointing to a storage medium.</returns>
        public virtual FileStream OpenFileStream()
        {
            // Each call returns a new stream that the factory does not keep, so the caller must
            // dispose it.
            return m_openHandler();
        }
    }
}
