using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Norlelio.Docify.Domain.Common
{
    /// <summary>
    /// Result shape of every remote call: the HTTP status, a message and whether it succeeded.
    /// </summary>
    public class ResponseBase
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
        public string Errors { get; set; }
    }
}

namespace Norlelio.Docify.Domain.Common.UseCase
{
    public interface ICommonUseCase
    {
        Task<T> TryExecute<T>(Func<Task<T>> func, int times, List<HttpStatusCode> codeNeedRetries = null) where T : ResponseBase, new();
    }
}
