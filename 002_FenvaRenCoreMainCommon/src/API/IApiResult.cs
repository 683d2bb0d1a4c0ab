/*
 * Describes an API call's outcome: errors, a success flag and the HTTP status.
 */
using System.Net;

namespace FenvaRen.Core.MainCommon.API {
    public interface IApiResult {
        ErrorModel Errors { get; set; }
        bool IsSuccess { get; }
        HttpStatusCode StatusCode { get; set; }
    }
}
