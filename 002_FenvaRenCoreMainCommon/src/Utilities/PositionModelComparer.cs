/*
 * Equality comparers for position objects, used to match items by syncGuid, for example for
 * Distinct or set operations. Both comparers hash on syncGuid, so only items with the same guid
 * get compared.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using System.Collections;
using System.Collections.Generic;

namespace FenvaRen.Core.MainCommon.Utilities
{
    /// <summary>
    /// This class is created to find duplicates in the List<FenvaRen.Core.MainCommon.API.Objects.position>  collection
    /// </summary>
    public class PositionModelComparer : IEqualityComparer<position>
    {
        public bool Equals(position x, position y)
        {
            // Two positions count as equal when their syncGuid matches; all other fields are
            // ignored.
            return x.syncGuid == y.syncGuid;    
        }

        public int GetHashCode(position obj)
        {
            return obj.syncGuid.GetHashCode();
        }
        
    }

    public class PositionSyncTimestampModelComparer : IEqualityComparer<position>
    {
        public bool Equals(position x, position y)
        {
            // Equal also requires y to be newer than x, so the comparison depends on argument
            // order: with a.timestamp 1 and b.timestamp 2 and the same guid, Equals(a,b) is true
            // and Equals(b,a) is false.
            return x.syncGuid == y.syncGuid && y.timestamp > x.timestamp;
        }

        public int GetHashCode(position obj)
        {
            return obj.syncGuid.GetHashCode();
        }

    }

}
