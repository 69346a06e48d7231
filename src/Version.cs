/*
 * Holds a three-part version number read from text such as "1.2.3", prints it back in that form
 * and tells whether two versions differ in any part. Text without exactly three dot-separated
 * parts becomes 0.0.0, while non-numeric parts or values outside the short range make the parse
 * throw.
 */
namespace GameLauncher
{
    using System;

    internal struct Version
    {
        private short major;
        private short minor;
        private short subMinor;

        internal static Version zero = new Version(0, 0, 0);

        internal Version(short _major, short _minor, short _subMinor)
        {
            major = _major;
            minor = _minor;
            subMinor = _subMinor;
        }

        internal Version(string _version)
        {
            string[] arr = _version.Split('.');

            if (arr.Length != 3)
            {
                major = 0;
                minor = 0;
                subMinor = 0;

                return;
            }

            major = short.Parse(arr[0]);
            minor = short.Parse(arr[1]);
            subMinor = short.Parse(arr[2]);
        }


        /// <summary>
        /// Checks each part for inequality only and gives no order, so 2.0.0 and 1.9.9 count as
        /// different either way round.
        /// </summary>
        internal bool IsDifferentThan(Version _otherVersion)
        {
            if (this.major != _otherVersion.major) {
                return true;
            }
            if (this.minor != _otherVersion.minor)
            {
                return true;
            }
            if (this.subMinor != _otherVersion.subMinor)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}", major, minor, subMinor);
        }
    }
}
