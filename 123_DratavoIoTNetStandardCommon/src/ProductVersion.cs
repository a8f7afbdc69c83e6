using System;

namespace Dratavo.IoT.NetStandardCommon
{
    public class ProductVersion
    {
        private int major, minor, patch, build;

        public ProductVersion(string verStr)
        {
            // Convert.ToInt32 throws FormatException for a non-numeric part such as "1.x", and for
            // an empty string, which splits into one empty part.
            var verArr = verStr.Split('.');
            if (verArr.Length >= 1)
            {
                major = Convert.ToInt32(verArr[0]);
            }
            if (verArr.Length >= 2)
            {
                minor = Convert.ToInt32(verArr[1]);
            }
            if (verArr.Length >= 3)
            {
                patch = Convert.ToInt32(verArr[2]);
            }
            if (verArr.Length >= 4)
            {
                build = Convert.ToInt32(verArr[3]);
            }
        }

        public static bool operator <(ProductVersion a, ProductVersion b)
        {
            // Numeric, not text, ordering: 1.9 < 1.10 because 9 < 10. A null operand is
            // dereferenced here and throws, unlike ==.
            if (a.major < b.major) return true;
            if (a.major > b.major) return false;
            if (a.minor < b.minor) return true;
            if (a.minor > b.minor) return false;
            if (a.patch < b.patch) return true;
            if (a.patch > b.patch) return false;
            if (a.build < b.build) return true;
            if (a.build > b.build) return false;
            // All four parts equal, so the comparison is strict.
            return false;
        }

        public static bool operator >(ProductVersion a, ProductVersion b)
        {
            // Greater means neither smaller nor equal.
            return !(a < b) && !(a == b);
        }

        public static bool operator >=(ProductVersion a, ProductVersion b)
        {
            return !(a < b);
        }

        public static bool operator <=(ProductVersion a, ProductVersion b)
        {
            return (a < b) || (a == b);
        }

        public static bool operator ==(ProductVersion a, ProductVersion b)
        {
            // Two nulls are equal; one null against a non-null is not.
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            
            if (ReferenceEquals(b, null))
                return false;
            
            if (ReferenceEquals(a, b))
                return true;

            return (a.major == b.major)
                    && (a.minor == b.minor)
                    && (a.patch == b.patch)
                    && (a.build == b.build);
        }

        public static bool operator !=(ProductVersion a, ProductVersion b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return $"{major}.{minor}.{patch}.{build}";
        }
    }
}
