using Norlelio.Docify.Domain.Common;
using Norlelio.Docify.Domain.Common.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Services
{

    public class UpdateFileData
    {
        public UpdateFileData(string fileIndexedDataResponse, bool isIndexSuccess)
        {
            FileIndexedDataResponse = fileIndexedDataResponse;
            IsIndexSuccess = isIndexSuccess;
        }

        public string FileIndexedDataResponse { get; set; }

        public bool IsIndexSuccess { get; set; }
    }
    public class CommonService : ICommonUseCase
    {
        private List<HttpStatusCode> IgnoreRetryCodes = new List<HttpStatusCode>() { HttpStatusCode.InternalServerError, HttpStatusCode.Unauthorized, HttpStatusCode.ServiceUnavailable, HttpStatusCode.Forbidden, HttpStatusCode.Conflict };

        /// <summary>
        /// Calls func up to times attempts. A successful response returns at once. A 401, 403, 409
        /// or 500 response also returns at once so the caller can handle it. Any other failed
        /// status is retried. If every attempt ends in a non-returning status, a new T() is
        /// returned.
        /// </summary>
        public async Task<T> TryExecute<T>(Func<Task<T>> func, int times, List<HttpStatusCode> codeNeedRetries = null) where T : ResponseBase, new()
        {

            while (times > 0)
            {
                try
                {
                    // The attempt is counted before the call, so the loop ends even when every
                    // response is a retryable failure.
                    --times;
                    var response = await func.Invoke();
                    if (response.Success)
                    {
                        return response;
                    }
                    switch (response.Status)
                    {
                        case 401:
                            return response;
                        case 403:
                            return response;
                        case 409:
                            return response;
                        case 500: // lỗi hệ thống, không retry
                            return response;
                    }

                }
                catch
                {
                    // A thrown exception uses up the attempt counted before the call. The last
                    // exception is rethrown once the budget reaches zero.
                    if (times <= 0)
                    {
                        throw;
                    }
                }

            }
            return new T();
        }

        /// <summary>
        /// Calls func with the signed-in credential; after a 401 it refreshes the session and calls
        /// again, up to times refreshes. Returns null when no user is signed in.
        /// </summary>
        protected async Task<T> TryExecuteSignedIn<T>(ILogin login, int times, Func<DocifyCredentials, Task<T>> func) where T : ResponseBase, new()
        {
            var retryTimes = times;
            while (true)
            {
                var credential = await login.CurrentUserCredential(false);
                if (credential == null) return null;
                var response = await TryExecute(() => func(credential), Math.Max(1, times));
                if (response.Status != 401 || retryTimes <= 0) return response;
                await login.RefreshSession();
                retryTimes--;
            }
        }

        /// <summary>
        /// Keeps only ASCII letters and digits. For example, "my-file_1.cs" becomes "myfile1cs".
        /// Different names can therefore give the same key.
        /// </summary>
        protected static string GenerateKeyFromFileName(string input)
        {
            // Define a regular expression pattern to match valid characters in the file name.
            string pattern = "[^a-zA-Z0-9]";

            // Replace invalid characters with an empty string using the regular expression.
            string sanitizedFileName = Regex.Replace(input, pattern, string.Empty);

            return sanitizedFileName;
        }
    }
}
