/*
 * Abstract layer between Sensor and the concrete sensor classes, adding the DataStorage that
 * acquired samples are written into.
 */
namespace EvroLin
{
    //==================================================================================
    //==================================================================================
    internal abstract class Sensor_Base : Sensor
    {
        /// <summary>
        /// Stays null until a subclass assigns it, which is expected to happen when acquisition
        /// starts.
        /// </summary>
        protected DataStorage m_dataStorage=null;

        //==================================================================================
        //==================================================================================
        public Sensor_Base()
        {
        }
    }
}
