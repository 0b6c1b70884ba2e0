using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Application.Enum;

namespace Norlelio.Docify.Application.Interfaces
{
    /// <summary>
    /// Sends one HTTP request and returns its result; any status but 200 comes back with
    /// Success false.
    /// </summary>
    public interface IRequestAPI
    {
        Task<TResponse> Execute<TRequest, TResponse>(TRequest body, string end_point, RequestType request_type = RequestType.POST, RequestFormat request_format = RequestFormat.Json)
            where TResponse : ResponseBase;

        Task<TResponse> Execute<TRequest, THeader, TResponse>(string end_point, TRequest body, THeader header, RequestType request_type = RequestType.POST, RequestFormat request_format = RequestFormat.Json, BodyType bodyType = BodyType.FormData, Dictionary<string, string> FilePaths = null)
            where THeader : HeaderBase
            where TResponse : ResponseBase;
    }
}
