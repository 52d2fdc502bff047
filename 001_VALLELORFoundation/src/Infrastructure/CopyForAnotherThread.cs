namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A CopyContext that copies any object that might be unsafe to use from another thread.
    /// </summary>
    public class CopyForAnotherThread : CopyContext
    {
        /// <summary>
        /// Copies an object for use on another thread or just recycles the object if its
        /// immutable.
        /// </summary>
        /// <typeparam name="T">The type of object to copy.</typeparam>
        /// <param name="oldObject">The object to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Copy<T>(T oldObject)
            where T : class
        {
            // A fresh context is made per call, so object mappings from one copy never carry over
            // to another.
            return new CopyForAnotherThread() .UpdateReference(oldObject);
        }

        /// <summary>
        /// Updates the specified object reference to be the correct reference for the new clone.
        /// </summary>
        /// <typeparam name="T">The type of the object to copy.</typeparam>
        /// <param name="oldObject">The object to update the reference for.</param>
        /// <returns>The updated object.</returns>
        public override T UpdateReference<T>(T oldObject)
        {
            // Check if we need to duplicate the current object
            T newObject = GetObjectMapping(oldObject);
            // An object already mapped in this context returns its existing copy. An object
            // reached twice is therefore cloned once, and shared references stay shared.
            if (newObject != null)
            {
                return newObject;
            }

            // If its thread-aware, clone it
            var threadAware = oldObject as IThreadAware;
            // Only thread-aware objects reporting themselves not thread-safe are cloned;
            // everything else is shared.
            if (threadAware != null && !threadAware.IsThreadSafe)
            {
                return Clone(oldObject);
            }

            // Otherwise just use the same object
            return oldObject;
        }
    }
}
