/*
 * Four states of a sync run: in progress, succeeded, not authenticated or failed.
 */
namespace FenvaRen.DA.Core.DAL.Models
{
    public enum SyncStatus
    {
        InProgress,
        Success,
        NotAuthenticated,
        Error
    };
}
