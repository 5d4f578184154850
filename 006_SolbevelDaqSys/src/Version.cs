/*
 * Holds a two-part version number whose Major and Minor values are set by the constructor and read
 * through get-only properties; derived classes may still change the protected fields.
 */
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys
{
    public class Version : IVersion
    {
        protected int _major;
        protected int _minor;

        public Version(int major, int minor)
        {
            _major = major;
            _minor = minor;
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
    }
}
