/*
 * Holds one process-wide DelsysManager and its config data behind static accessors. The first read
 * of Instance, DelsysManager or ConfigFolder creates the manager and, if none was set, a default
 * config. Setting ConfigFolder replaces the config and runs InitializeDelsysManager with it.
 */
namespace EvroLin
{
    internal sealed class DelsysManagerSingleton
    {
        private static readonly DelsysManagerSingleton _instance = new DelsysManagerSingleton();
        private DelsysManager _delsys_manager;
        private DelsysConfigData _delsys_config_data;
        private DelsysManagerSingleton()
        {
            _delsys_manager = null;
            _delsys_config_data = null;
        }

        public string getConfigFolder()
        {
            return _instance._delsys_config_data.m_configFolder;
        }

        public void setDelsysConfigData(DelsysConfigData obj)
        {
            _delsys_config_data = obj;
        }


        /// <summary>
        /// Creation happens only while the manager is null, so a config set earlier through
        /// setDelsysConfigData is kept.
        /// </summary>
        public static DelsysManagerSingleton Instance
        {
            get
            {
                if(_instance._delsys_manager == null)
                {
                    _instance._delsys_manager = new DelsysManager();
                    if (_instance._delsys_config_data == null)
                    {
                        _instance._delsys_config_data = new DelsysConfigData();
                    }
                }
                return _instance;
            }
        }
        public static string ConfigFolder
        {
            set
            {
                Instance._delsys_config_data = new DelsysConfigData();
                Instance._delsys_config_data.m_configFolder = value;
                Instance._delsys_manager.InitializeDelsysManager(_instance._delsys_config_data);
            }
        }
        /// <summary>
        /// Goes through Instance, so the manager exists before it is returned.
        /// </summary>
        public static DelsysManager DelsysManager
        {
            get
            {
                return Instance._delsys_manager;
            }
        }
    }
}
