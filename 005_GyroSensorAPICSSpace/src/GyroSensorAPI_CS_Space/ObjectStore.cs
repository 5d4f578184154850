using System.Collections;

namespace GyroSensorAPI_CS_Space
{
    //! %Class to store a fixed number of structure instances.
    /*! \note ObjectStore DO NOT initialize the structure, 
     * this has to be done by hand if necessary.
     */
    internal class ObjectStore<T> where T : struct
    {

        //!	Default constructor
        /*! Creates a list of instances of the struct to be handled in the Store.
         * 
         * @param	nObjects	Maximum number of objects to be stored.
         */

        public ObjectStore(int	 nObjects)
        {
            // Queue stores object, so each struct is boxed. m_allObjects holds separate boxes from
            // the unused queue, so it does not track changes.
            m_allObjects = new Queue();
            m_unusedObjects = new Queue();

            // create all objects
            for (int i = 0; i < nObjects; ++i)
            {
                T new_object = new T();
                m_allObjects.Enqueue(new_object);
                m_unusedObjects.Enqueue(new_object);
            }
        }

        ~ObjectStore()
        {
            while (m_unusedObjects.Count > 0)
                m_unusedObjects.Dequeue();

            while (m_allObjects.Count > 0)
            {
                m_allObjects.Dequeue();
            }

            m_allObjects = null;
            m_unusedObjects = null;
        }
        //!	Gets an instance for use
        /*! Dequeues an instance of the struct, which corresponds to the first instance
         * created in the Store. Returning it to the caller for usage. The caller is 
         * responsible to release the instance using the ReleaseObj() method.
        * 
        * @return	Returns the unused instance of the struct.
        */
        public T GetObj()
        {
            // T is a struct, so the caller gets a copy. Throws InvalidOperationException when
            // every instance has been taken.
            return (T) m_unusedObjects.Dequeue();
        }
       
        //!	Releases an instance
        /*! Releases an instance already obtained using the GetObj.
         * 
         *	@param	obj	The instance to release
            */
        public void ReleaseObj(T obj)
        {
            // There is no check against the pool size, so releasing more than was taken grows the
            // unused queue beyond nObjects.
            m_unusedObjects.Enqueue(obj);
        }

        #region Variables

        //! Queue storing all the structure instances.
        protected Queue	m_allObjects;
        //! Queue storing the structure instances that are NOT in use.
        protected Queue	m_unusedObjects;

        #endregion

    };//End class ObjectStore

}
