/*
 * Holds a four-part version number in the order major, maintenance, minor, hotfix, built from a
 * dotted string or from integers. The < and == operators compare those parts, and the other
 * comparison operators are built from these two. The formatting methods print all four parts, only
 * the first three, only the hotfix, or the version without its trailing zero parts. The clone
 * methods return new instances with the lower parts reset to zero.
 */
namespace Dratavo.Connect.Common
{
    public class ProductVersion
    {
        private int major, maintenance, minor, hotfix;

        public ProductVersion(string verStr)
        {
            // Parts beyond the fourth are ignored, and parts not given stay 0, so "1.2" gives
            // 1.2.0.0. A part that isn't a number, including the empty part from "" or "1..2",
            // makes Convert.ToInt32 throw a FormatException.
            var nodes = verStr.Split('.');
            if (nodes.Length > 0)
                major = Convert.ToInt32(nodes[0]);
            if (nodes.Length > 1)
                maintenance = Convert.ToInt32(nodes[1]);
            if (nodes.Length > 2)
                minor = Convert.ToInt32(nodes[2]);
            if (nodes.Length > 3)
                hotfix = Convert.ToInt32(nodes[3]);
        }

        public ProductVersion(int major, int maintenance = 0, int minor = 0, int hotfix = 0)
        {
            this.major = major;
            this.maintenance = maintenance;
            this.minor = minor;
            this.hotfix = hotfix;
        }

        public static bool operator <(ProductVersion a, ProductVersion b)
        {
            if (a.major < b.major)
                return true;
            if (a.major > b.major)
                return false;
            if (a.maintenance < b.maintenance)
                return true;
            if (a.maintenance > b.maintenance)
                return false;
            if (a.minor < b.minor)
                return true;
            if (a.minor > b.minor)
                return false;
            if (a.hotfix < b.hotfix)
                return true;
            if (a.hotfix > b.hotfix)
                return false;
            return false;
        }

        public static bool operator >(ProductVersion a, ProductVersion b)
        {
            // Strictly greater means neither less nor equal.
            return !(a < b) && !(a == b);
        }

        public static bool operator >=(ProductVersion a, ProductVersion b)
        {
            return !(a < b);
        }
        public static bool operator <=(ProductVersion a, ProductVersion b)
        {
            return (a < b || a == b);
        }

        public static bool operator ==(ProductVersion a, ProductVersion b)
        {
            // The casts to object compare references, so the null checks don't call this operator
            // again. Two nulls are equal and one null is not; the same instance returns true at
            // once.
            if ((object)a == null)
                return (object)b == null;
            if ((object)b == null)
                return false;
            if ((object)a == (object)b)
                return true;
            return a.major == b.major &&
                   a.maintenance == b.maintenance &&
                   a.minor == b.minor &&
                   a.hotfix == b.hotfix;
        }

        public static bool operator !=(ProductVersion a, ProductVersion b)
        {
            return !(a == b);
        }

        public int CompareMajor(ProductVersion other)
        {
            return major.CompareTo(other.major);
        }
        
        public override string ToString()
        {
            return $"{major}.{maintenance}.{minor}.{hotfix}";
        }

        public string ToStringMajorMaintenanceMinor()
        {
            return $"{major}.{maintenance}.{minor}";
        }

        public string ToStringTrimZeros()
        {
            if (hotfix != 0)
                return ToString();
            if (minor != 0)
                return ToStringMajorMaintenanceMinor();
            return maintenance != 0 ? $"{major}.{maintenance}" : $"{major}";
        }

        public ProductVersion CloneKeepMajorMaintenanceMinor()
        {
            return new ProductVersion(major, maintenance, minor);
        }

        public ProductVersion CloneKeepMajorMaintenance()
        {
            return new ProductVersion(major, maintenance, 0);
        }

        public string ToStringBuild()
        {
            return $"{hotfix}";
        }
    }
}
