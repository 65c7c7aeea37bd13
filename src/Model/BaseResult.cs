using System;
using System.Net;

namespace Sysadex.Naa.Sdk.Model
{
    [Serializable]
    public class BaseResultRoot
    {
        private string _error;

        public BaseResultRoot()
        {
            // A new result counts as successful until an error is recorded.
            IsSuccess = true;
        }

        /// <summary>
        /// Result (bool)
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                // Setting any non-null error marks the result failed. Setting null does not make
                // it successful again.
                if (value != null) IsSuccess = false;
            }
        }

        /// <summary>
        /// Error message Detail
        /// </summary>
        public string ErrorDetail { get; set; }

        /// <summary>
        /// Http Response StatusCode
        /// </summary>
        public HttpStatusCode? StatusCode { get; set; }

        /// <summary>
        /// Http Response ReasonPhrase
        /// </summary>
        public string ReasonPhrase { get; set; }

        /// <summary>
        /// Exception if any
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Http Request Content Size in bytes
        /// </summary>
        public int SentContentSize { get; set; }

        /// <summary>
        /// Elapsed time
        /// </summary>
        public double Elapsed { get; set; }

        /// <summary>
        /// Copy to other object (typically onto derived from this one)
        /// </summary>
        /// <param name="target"></param>
        /// <param name="errorPrefix"></param>
        public void CopyTo(BaseResultRoot target, string errorPrefix = null)
        {
            // CopyTo copies status and error details but not SentContentSize or Elapsed.
            target.StatusCode = StatusCode;
            target.ReasonPhrase = ReasonPhrase;
            // With a prefix, a null Error still becomes "prefix; " and so marks the target failed.
            target.Error = errorPrefix == null ? Error : errorPrefix + "; " + Error;
            target.Exception = Exception;
            target.ErrorDetail = ErrorDetail;
            // Applied last so it overrides the failure flag the Error setter may have just set.
            target.IsSuccess = IsSuccess;
        }
    }
    
    [Serializable]
    public class BaseResult : BaseResultRoot
    {
    }

    public class BaseResult<T> : BaseResultRoot
    {
        public T Result { get; set; }
    }

    public class NullResult
    {
    }
}
