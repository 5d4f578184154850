/*
 * Holds a four-part version number as read-only Major, Minor, Build and Revision properties, set
 * once by the constructor; the backing fields are protected, so only derived classes can change
 * them after construction.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public class ExtVersion : IExtVersion
    {
        protected int _major;
        protected int _minor;
        protected int _build;
        protected int _revision;

        /// <summary>
        /// Stores each value as given, with no range check, so negative numbers pass through.
        /// </summary>
        public ExtVersion(int major, int minor, int build, int revision)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _revision = revision;
        }

        public int Major
        {
            get
            {
                return _major;
            }
        }
        public int Minor
        {
            get
            {
                return _minor;
            }
        }
        public int Build
        {
            get
            {
                return _build;
            }
        }
        public int Revision
        {
            get
            {
                return _revision;
            }
        }
    }
}
