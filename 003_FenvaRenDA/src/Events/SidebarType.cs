/*
 * Two sidebar kinds numbered from one, so zero names no member.
 */
using FenvaRen.DA.Core.DAL.Models;

namespace FenvaRen.DA.Events
{
    public enum SidebarType
    {
        Notes = 1,
        Highlights = 2
    }
}
