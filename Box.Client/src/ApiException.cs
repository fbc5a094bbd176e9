/*
 * Exception type for failed remote API calls. Its message names the call and the returned status,
 * and the second constructor also names the affected path.
 */
using System;

namespace Box.Client
{
    class ApiException : Exception
    {
        public ApiException(string apiName, string status)
            :base(String.Format("API call \"{0}\" failed. Status: {1}", apiName, status))
        {}

        public ApiException(string apiName, string file, string status)
            : base(String.Format("API call \"{0}\" failed. Path: \"{1}\" Status: {2}", apiName, file, status))
        { }
    }
}
