using System.Net;

namespace FenvaRen.Core.MainCommon.API
{
    /// <summary>
    /// This class is used by ApiExceptionExtension of type extension method.
    /// This class is used as a return type in Web Api methods.
    /// It wraps the result in this generic class  <typeparamref name="T"/>
    /// </summary>
    public class ApiResult<T> : IApiResult
    {
        /// <summary>
        /// Errors list
        /// </summary>
        public ErrorModel Errors { get; set; }

        /// <summary>
        /// Action method result
        /// </summary>
        public T Result { get; set; }

        /// <summary>
        /// A null Errors also counts as success. Only the constructors that take (HttpStatusCode)
        /// leave Errors null.
        /// </summary>
        public bool IsSuccess => this.Errors == null || this.Errors.ErrorsNumber == 0;

        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Starts with an empty ErrorModel, so IsSuccess is true and StatusCode is 0.
        /// </summary>
        public ApiResult()
        {
            this.Errors = new ErrorModel();
        }

        public ApiResult(T result) : this()
        {
            this.Result = result;
        }

        /// <summary>
        /// Does not chain to this(), so Errors stays null here.
        /// </summary>
        public ApiResult(HttpStatusCode statusCode)
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// errors must not be null, because ErrorsNumber is read at once. With zero errors,
        /// StatusCode stays 0.
        /// </summary>
        public ApiResult(ErrorModel errors)
        {
            this.Errors = errors;
            if (this.Errors.ErrorsNumber > 0)
            {
                this.StatusCode = HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// This constructor and the one taking ErrorModel alone are the shapes that
        /// Activator.CreateInstance in ZENRATORApi relies on; removing either breaks that call.
        /// </summary>
        public ApiResult(ErrorModel errors, HttpStatusCode statusCode) : this(statusCode)
        {
            this.Errors = errors;
        }

        /// <summary>
        /// The error status is set by the chained constructor before Result is assigned.
        /// </summary>
        public ApiResult(T result, ErrorModel errors) : this(errors)
        {
            this.Result = result;
        }
    }
}
