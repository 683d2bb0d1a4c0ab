/*
 * Treats two markings as equal when their SyncGuid values match, and takes the hash from SyncGuid
 * alone so the two stay consistent.
 */
using FenvaRen.DA.Core.DAL.Models;
using System.Collections.Generic;

namespace FenvaRen.DA.Helpers
{
    public class MarkingModelComparer : IEqualityComparer<Marking>
    {
        public bool Equals(Marking x, Marking y)
        {
            return x.SyncGuid == y.SyncGuid;
        }

        public int GetHashCode(Marking obj)
        {
            return obj.SyncGuid.GetHashCode();
        }
    }
}
