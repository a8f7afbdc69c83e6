/*
 * Holds one resource type's consumed amount in a long that is updated atomically, along with that
 * type's description. Values are grouped into bands of 2 to the power of ConditionsBorderBits.
 * Change and Set return true only when an update may have moved the value into another band, so
 * callers re-check conditions only in that case.
 */
using Dratavo.Connect.Common.ResourceManagement;
using System.Threading;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public struct Resource : IResource
    {
        public ResourceTypeIds TypeId { get; private set; }

        public long Consumed => Interlocked.Read(ref value);

        public IResourceDescription Description { get; private set; }

        private long borderDelta;

        private long value;

        public Resource(ResourceTypeIds typeId, IResourceDescription description, long value = 0)
        {
            TypeId = typeId;
            this.value = value;
            Description = description ?? ResourceDescription.Empty;
            // With ConditionsBorderBits 4, borderDelta is 16, the width of one band.
            borderDelta = 1 << Description.ConditionsBorderBits;
        }

        public Resource(Resource origin)
        {
            TypeId = origin.TypeId;
            Description = origin.Description;
            // Consumed reads the source value with Interlocked, so the copy takes a whole 64-bit
            // value.
            value = origin.Consumed;
            borderDelta = origin.borderDelta;
        }

        /// <summary>
        /// Increases or decreases consumed resources
        /// </summary>
        /// <param name="delta">to be added</param>
        /// <param name="newVal">resulted value</param>
        /// <returns>true when the monitoring state might have changed</returns>
        public bool Change(long delta, out long newVal)
        {
            newVal = Interlocked.Add(ref value, delta);
            // A step at least as wide as a band is reported without comparing bands.
            if (System.Math.Abs(delta) >= borderDelta) return true;
            // newVal-delta rebuilds the value before the add. With 4 bits, going from 15 to 17
            // compares 15>>4=0 with 17>>4=1, so the result is true.
            if (((newVal-delta) >> Description.ConditionsBorderBits) != (newVal >> Description.ConditionsBorderBits)) return true;

            return false;
        }

        public bool Set(long newVal)
        {
            // Exchange returns the old value, so this compares the band before the set with the
            // band after it.
            if ((Interlocked.Exchange(ref value, newVal) >> Description.ConditionsBorderBits) != (newVal >> Description.ConditionsBorderBits)) return true;
            return false;
        }
    }
}
