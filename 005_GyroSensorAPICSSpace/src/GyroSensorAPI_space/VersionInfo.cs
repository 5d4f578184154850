namespace GyroSensorAPI_space
{
    //! %Struct containing the version information.
    public struct VersionInfo
    {
        /// <summary>
        /// Null unless it has been assigned, because struct strings default to null.
        /// </summary>
        public string version; //!< Soft version
    }
}
