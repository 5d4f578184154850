/*
 * Holds one lazily created Sensor_IWS2_Manager inside a static singleton. Instance builds the
 * manager on first read, and the Sensor_IWS2_Manager property goes through Instance, so reading it
 * creates the manager if needed.
 */
namespace EvroLin
{
    sealed class Sensor_IWS2_ManagerSingleton
    {
        private Sensor_IWS2_Manager _iws2_manager;
        private Sensor_IWS2_ManagerSingleton()
        {
            _iws2_manager = null;
        }
        
        private static readonly Sensor_IWS2_ManagerSingleton _instance = new Sensor_IWS2_ManagerSingleton();

        public static Sensor_IWS2_ManagerSingleton Instance {
            get
            {
                if (_instance._iws2_manager == null)
                    _instance._iws2_manager = new Sensor_IWS2_Manager();
                return _instance;
            }
        
        }

        public static Sensor_IWS2_Manager Sensor_IWS2_Manager {
            get
            {
                    return Instance._iws2_manager;
            }
        
        }
        
        
    }
}
