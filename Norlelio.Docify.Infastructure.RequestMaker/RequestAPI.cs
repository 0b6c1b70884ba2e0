/*
 * Sends HTTP calls through RestSharp and turns each reply into a ResponseBase-derived result for
 * the application layer. Each public method builds a fresh client and request and copies the
 * application's method and format enums onto RestSharp's by numeric value. It then adds headers
 * and a body, form fields or query parameters according to the variant, and runs the request once.
 * A 200 reply is deserialized into TResponse and stamped with Status 200 and Message "OK"; any
 * other status is logged to the console and returned as a TResponse that carries only the status
 * and RestSharp's error text. The class has no fields; the only shared state it touches is the
 * process-wide ServicePointManager, which several variants overwrite, so the order of calls
 * decides which TLS protocols later requests may use.
 */
using Norlelio.Docify.Application;
using Norlelio.Docify.Application.Enum;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Norlelio.Docify.Infastructure.RequestMaker
{
    /// <summary>
    /// Nothing is carried from one call to the next except the ServicePointManager settings; every
    /// method creates and drops its own RestClient and RestRequest.
    /// </summary>
    public class RequestAPI : Application.Interfaces.IRequestAPI
    {
        #region Request
        /// <summary>
        /// Sends body as Newtonsoft JSON for POST and PUT and as parameters for GET, and sends
        /// nothing for DELETE, PATCH, HEAD, OPTIONS or any other value. No custom headers are
        /// added.
        /// </summary>
        public async Task<TResponse> Execute<TRequest, TResponse>(TRequest body, string end_point, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json)
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                // Both casts map by the underlying integer, so RequestFormat and RequestType must
                // keep the same numeric values as RestSharp's DataFormat and Method; reordering
                // either enum changes the format or verb actually sent without any error.
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                // Method is already set above, so this switch only decides where the body goes.
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            // ToDictionary flattens the body through a JSON round trip, e.g. new {
                            // Id = 5, Name = "a" } gives Id="5" and Name="a"; RestSharp places
                            // these GetOrPost parameters in the query string for a GET.
                            var properties = ToDictionary<string>(body);
                            foreach (var item in properties) request.AddParameter(item.Key, item.Value);
                            break;
                        }
                    case Application.Enum.RequestType.POST:
                        {
                            // Pre-serializing with Newtonsoft means JsonProperty and similar
                            // attributes on TRequest decide the field names in the payload.
                            request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);
                            break;
                        }
                    case Application.Enum.RequestType.PUT:
                        {
                            request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);
                            break;
                        }
                    // From here to the end of the switch no parameter is added, so body is ignored
                    // for these verbs.
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Awaited, so this overload does not hold the calling thread while the request is
                // in flight.
                var response = await client.ExecuteAsync(request);
                // Only exactly 200 counts as success; 201, 204 and every other status take the
                // failure branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The reply body must be JSON that Newtonsoft can map onto TResponse; any
                    // Status, Message or Success it carried is overwritten by the next three
                    // lines.
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    result.Status = 200;
                    result.Message = "OK";
                    result.Success = true;
                    return result;
                }
                else
                {
                    // Failure is reported only on the console, as a separator, the endpoint and
                    // the raw reply body; no exception is raised for an HTTP error status.
                    Console.WriteLine("==========================================================================");
                    Console.WriteLine($"Call API failed");
                    Console.WriteLine(end_point);
                    Console.WriteLine(response.Content);
                    // Message becomes an empty string when RestSharp has no error text, while
                    // Errors keeps the null, so the two fields can differ for the same failure.
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    // A ResponseBase instance cannot be cast to the derived TResponse, so the
                    // failure is copied by serializing it and reading it back as TResponse;
                    // members that only TResponse declares keep whatever its construction gives
                    // them.
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                // Rethrows with the original stack, so exceptions from building the request or
                // from deserializing the reply reach the caller unchanged.
                throw;
            }

        }
        /// <summary>
        /// Here the endpoint comes first, unlike the two-type-parameter overload. Every public
        /// property of header becomes a request header, files from FilePaths are attached as
        /// multipart fields or raw bytes depending on bodyType, and only then is the body placed
        /// according to the verb.
        /// </summary>
        public async Task<TResponse> Execute<TRequest, THeader, TResponse>(string end_point, TRequest body, THeader header, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json, Application.Enum.BodyType bodyType = Application.Enum.BodyType.FormData, Dictionary<string, string> FilePaths = null)
            where THeader : HeaderBase
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                // Header names come from JsonProperty when present, else the C# property name, and
                // values use ToString; e.g. [JsonProperty("x-api-key")] ApiKey = "k" sends
                // x-api-key: k. header must not be null, since GetType is called on it.
                var headerProperties = header.GetType().GetProperties();
                foreach (var prop in headerProperties)
                {
                    var jsonPropertyAttribute = prop.GetCustomAttribute<JsonPropertyAttribute>();
                    var propertyName = jsonPropertyAttribute != null ? jsonPropertyAttribute.PropertyName : prop.Name;

                    request.AddHeader(propertyName, prop.GetValue(header)?.ToString());
                }
                // This switch must run before the verb switch: it is the only place
                // AlwaysMultipartFormData is set, and the POST and PUT branches below read that
                // flag to choose between form fields and a JSON body.
                switch (bodyType)
                {
                    case BodyType.FormData:
                        // Multipart is switched on only when at least one file is given; FormData
                        // with a null or empty FilePaths leaves POST and PUT sending a plain JSON
                        // body.
                        if (FilePaths != null && FilePaths.Count>0)
                        {
                            request.AlwaysMultipartFormData = true;
                            foreach (var item in FilePaths)
                            {
                                // Key is the form field name and Value a file path, e.g. { "doc":
                                // "a.pdf" } attaches that file under field doc.
                                request.AddFile(item.Key, item.Value);
                            }
                        };
                        break;
                    // Each file is read whole into memory and added as an octet-stream request
                    // body; only the dictionary values are used, and a missing file throws from
                    // ReadAllBytes. Binary leaves the multipart flag unset, so POST and PUT below
                    // also add a JSON body parameter.
                    case BodyType.Binary:
                        if (FilePaths != null && FilePaths.Count > 0)
                            foreach (var item in FilePaths)
                            {
                                request.AddParameter("application/octet-stream", File.ReadAllBytes(item.Value), RestSharp.ParameterType.RequestBody);
                            }
                        break;
                }
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            var properties = ToDictionary<string>(body);
                            foreach (var item in properties) request.AddParameter(item.Key, item.Value);
                            break;
                        }
                    case Application.Enum.RequestType.POST:
                        {
                            // True only when FormData with files was chosen above; each property
                            // of body then becomes its own form field beside the files, named by
                            // the same JsonProperty-or-name rule as the headers.
                            if (request.AlwaysMultipartFormData)
                            {
                                var properties = body.GetType().GetProperties();
                                foreach (var prop in properties)
                                {
                                    var jsonPropertyAttribute = prop.GetCustomAttribute<JsonPropertyAttribute>();
                                    var propertyName = jsonPropertyAttribute != null ? jsonPropertyAttribute.PropertyName : prop.Name;

                                    request.AddParameter(propertyName, prop.GetValue(body)?.ToString());
                                }
                            }
                            else
                            {
                                // Without files the body goes out as Newtonsoft JSON, as in the
                                // first overload.
                                request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);
                            }
                            break;
                        }
                    case Application.Enum.RequestType.PUT:
                        {
                            // Same rule as the POST branch: form fields when multipart was
                            // switched on, JSON otherwise.
                            if (request.AlwaysMultipartFormData)
                            {
                                var properties = body.GetType().GetProperties();
                                foreach (var prop in properties)
                                {
                                    var jsonPropertyAttribute = prop.GetCustomAttribute<JsonPropertyAttribute>();
                                    var propertyName = jsonPropertyAttribute != null ? jsonPropertyAttribute.PropertyName : prop.Name;

                                    request.AddParameter(propertyName, prop.GetValue(body)?.ToString());
                                }
                            }
                            else
                            {
                                request.AddParameter("application/json", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);
                            }
                            break;
                        }
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // From here on the result handling matches the first overload: only 200 is
                // success, and failures are copied into TResponse through JSON.
                var response = await client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    result.Status = 200;
                    result.Message = "OK";
                    result.Success = true;
                    return result;
                }
                else
                {
                    Console.WriteLine("==========================================================================");
                    Console.WriteLine($"Call API failed");
                    Console.WriteLine(end_point);
                    Console.WriteLine(response.Content);
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the configured credentials: headers come from authentication.Header and the body
        /// is authentication.AuthenticationBody as JSON, whatever request_type is. Nothing is
        /// awaited and client.Execute is synchronous, so the thread blocks until the reply arrives
        /// and the returned Task is already complete.
        /// </summary>
        public async Task<TResponse> ExecuteAuthenticate<TResponse, TAuthenticate>(string end_point, AuthenticationApiConfig authentication, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json)
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                
                // Header has the form "Name:Value;Name:Value"; e.g.
                // "Accept:application/json;X-Key:abc" gives Accept=application/json and X-Key=abc.
                // Only the text between the first and second colon is kept, so "X:a:b" yields "a";
                // a part without a colon throws IndexOutOfRangeException, a repeated name throws
                // ArgumentException from ToDictionary, and spaces are not trimmed.
                var headers = authentication.Header.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(part => part.Split(':'))
                        .ToDictionary(split => split[0], split => split[1]);
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
                // The parameter name is used as the content type, charset included; the body is
                // added before the switch, so it is sent even for GET.
                request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(authentication.AuthenticationBody), RestSharp.ParameterType.RequestBody);
                // Every branch is empty; the verb affects only request.Method set above.
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.POST:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PUT:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Synchronous call: the thread waits here for the reply.
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    result.Status = 200;
                    result.Message = "OK";
                    result.Success = true;
                    return result;
                }
                else
                {
                    // Only the separator and endpoint are printed; the reply body is not logged in
                    // this variant.
                    Console.WriteLine("==========================================================================");
                    Console.WriteLine($"Call API failed");
                    Console.WriteLine(end_point);
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Same request as ExecuteAuthenticate, plus the TLS setup below, and a failure log that
        /// prints only the separator line.
        /// </summary>
        public async Task<TResponse> ExecuteAuthenticateSELVILIN<TResponse, TAuthenticate>(string end_point, AuthenticationApiConfig authentication, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json)
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                // A plain substring test on the whole endpoint text, so it matches wherever that
                // text appears in the URL, path and query included.
                if (end_point.Contains("somewhere.com"))
                {
                    // Both settings belong to the process-wide ServicePointManager and stay in
                    // force after this call until something overwrites them; ExecuteWithBearer,
                    // ExecuteSELVILIN and ExecuteWithBearerAndFile each set SecurityProtocol back
                    // to TLS 1.2 alone.
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                var headers = authentication.Header.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(part => part.Split(':'))
                        .ToDictionary(split => split[0], split => split[1]);
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
                // As in ExecuteAuthenticate, the credential body is added before the switch and so
                // goes out for every verb.
                request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(authentication.AuthenticationBody), RestSharp.ParameterType.RequestBody);
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.POST:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PUT:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Synchronous despite the async signature, as in ExecuteAuthenticate.
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    result.Status = 200;
                    result.Message = "OK";
                    result.Success = true;
                    return result;
                }
                else
                {
                    // Neither the endpoint nor the reply body is printed here.
                    Console.WriteLine("==========================================================================");
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The optional authentication supplies extra headers in the same "Name:Value;Name:Value"
        /// form. The bearer header is always added after them.
        /// </summary>
        public async Task<TResponse> ExecuteWithBearer<TRequest, TResponse>(TRequest body, string end_point, string BearerToken, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json, AuthenticationApiConfig authentication = null)
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                // This is a process-wide setting. It replaces any protocol list set earlier,
                // including the wider list set in ExecuteAuthenticateSELVILIN.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // With authentication null only the bearer header is sent; otherwise Header is
                // parsed by the same Name:Value rules as in ExecuteAuthenticate, including its
                // exceptions.
                if (authentication != null)
                {
                    var headers = authentication.Header.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(part => part.Split(':'))
                        .ToDictionary(split => split[0], split => split[1]);
                    foreach (var header in headers)
                    {
                        request.AddHeader(header.Key, header.Value);
                    }
                }
                // A null or empty BearerToken still produces this header, as "Bearer " with
                // nothing after it.
                request.AddHeader("Authorization", $"Bearer {BearerToken}");
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            // As in Execute, GET sends the body's flattened properties as
                            // parameters instead of a request body.
                            var properties = ToDictionary<string>(body);
                            foreach (var item in properties) request.AddParameter(item.Key, item.Value);
                            break;
                        }
                    case Application.Enum.RequestType.POST:
                        {
                            // The body object is handed to RestSharp as is, not pre-serialized
                            // with Newtonsoft, so Newtonsoft attributes on it may not shape the
                            // payload. Compare the POST branch of ExecuteSELVILIN.
                            request.AddParameter("application/json", body, RestSharp.ParameterType.RequestBody);
                            break;
                        }
                    case Application.Enum.RequestType.PUT:
                        {
                            // PUT hands the body object to RestSharp the same way as the POST
                            // branch above.
                            request.AddParameter("application/json", body, RestSharp.ParameterType.RequestBody);
                            break;
                        }
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Synchronous call inside an async method; the thread blocks until the reply
                // arrives.
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    result.Status = 200;
                    result.Message = "OK";
                    result.Success = true;
                    return result;
                }
                else
                {
                    // The failure log here prints the separator and endpoint but not the reply
                    // body.
                    Console.WriteLine("==========================================================================");
                    Console.WriteLine($"Call API failed");
                    Console.WriteLine(end_point);
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Here authentication is required. Its Header is read without a null check.
        /// </summary>
        public async Task<TResponse> ExecuteSELVILIN<TRequest, TResponse>(TRequest body, string end_point, AuthenticationApiConfig authentication, string BearerToken, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json)
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                // Overwrites the process-wide protocol list with TLS 1.2 alone before this request
                // is sent.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // authentication.Header is parsed by the same Name:Value rules as in
                // ExecuteAuthenticate; the bearer header is added after these entries.
                var headers = authentication.Header.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => part.Split(':'))
                    .ToDictionary(split => split[0], split => split[1]);
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }

                request.AddHeader("Authorization", $"Bearer {BearerToken}");
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            var properties = ToDictionary<string>(body);
                            foreach (var item in properties) request.AddParameter(item.Key, item.Value);
                            break;
                        }
                    case Application.Enum.RequestType.POST:
                        {
                            // Pre-serialized with Newtonsoft and sent with an explicit UTF-8
                            // charset in the content type.
                            request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(body), RestSharp.ParameterType.RequestBody);
                            break;
                        }
                    // No body is added for PUT in this variant, so body is dropped for that verb.
                    case Application.Enum.RequestType.PUT:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Synchronous call; the thread waits here for the reply.
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    // The Success value from the reply JSON is kept rather than forced to true,
                    // e.g. a 200 reply {"Success":false} returns Status 200, Message "OK", Success
                    // false. Both branches replace whatever Message the server sent with "OK".
                    if (!result.Success)
                    {
                        result.Status = 200;
                        result.Message = "OK";
                        result.Success = false;
                        return result;
                    }
                    else
                    {
                        result.Status = 200;
                        result.Message = "OK";
                        result.Success = true;
                        return result;
                    }
                }
                else
                {
                    Console.WriteLine("==========================================================================");
                    Console.WriteLine($"Call API failed");
                    Console.WriteLine(end_point);
                    // Unlike ExecuteWithBearer, this failure log includes the raw reply body.
                    Console.WriteLine(response.Content);
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Sends one file plus the body as a multipart form: the file under field "file" and the
        /// whole body, as a JSON string, under field "object". Both are added before the verb
        /// switch, so they go out for every verb; authentication is required, as its Header is read
        /// without a null check.
        /// </summary>
        public async Task<TResponse> ExecuteWithBearerAndFile<TRequest, TResponse>(TRequest body, string end_point, FileData file, AuthenticationApiConfig authentication, string BearerToken, Application.Enum.RequestType request_type = Application.Enum.RequestType.POST, Application.Enum.RequestFormat request_format = Application.Enum.RequestFormat.Json)
            where TResponse : ResponseBase
        {
            try
            {
                var client = new RestSharp.RestClient();
                var request = new RestSharp.RestRequest(end_point);
                request.RequestFormat = (RestSharp.DataFormat)request_format;
                request.Method = (RestSharp.Method)request_type;
                // Overwrites the process-wide protocol list with TLS 1.2 alone, as in
                // ExecuteSELVILIN.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var headers = authentication.Header.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => part.Split(':'))
                    .ToDictionary(split => split[0], split => split[1]);
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }

                // Content-Type is set explicitly here rather than left to RestSharp.
                request.AddHeader("Content-Type", $"multipart/form-data");
                request.AddHeader("Authorization", $"Bearer {BearerToken}");
                // file.Data and file.FileName are passed to AddFile under the fixed field name
                // "file"; file must not be null.
                request.AddFile("file", file.Data, file.FileName);
                // The body reaches the server only as this single form field holding its
                // Newtonsoft JSON text.
                request.AddParameter("object", JsonConvert.SerializeObject(body));
                switch (request_type)
                {
                    case Application.Enum.RequestType.GET:
                        {
                            // For GET the body's flattened properties are added as parameters on
                            // top of the "object" field already added.
                            var properties = ToDictionary<string>(body);
                            foreach (var item in properties) request.AddParameter(item.Key, item.Value);
                            break;
                        }
                    // POST needs nothing more; there is no PUT case, so PUT falls to default and
                    // also adds nothing.
                    case Application.Enum.RequestType.POST:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.DELETE:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.PATCH:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.HEAD:
                        {
                            break;
                        }
                    case Application.Enum.RequestType.OPTIONS:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Synchronous call; the thread blocks here until the upload completes and the
                // reply arrives.
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<TResponse>(response.Content);
                    result.Status = 200;
                    result.Message = "OK";
                    result.Success = true;
                    return result;
                }
                else
                {
                    Console.WriteLine("==========================================================================");
                    Console.WriteLine($"Call API failed");
                    Console.WriteLine(end_point);
                    // The raw reply body is printed here, which helps when the server rejects the
                    // form.
                    Console.WriteLine(response.Content);
                    var failed = new ResponseBase()
                    {
                        Status = (int)response.StatusCode,
                        Message = response.ErrorMessage == null ? string.Empty : response.ErrorMessage,
                        Errors = response.ErrorMessage,
                        Success = false,
                    };
                    return JsonConvert.DeserializeObject<TResponse>(JsonConvert.SerializeObject(failed));
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Flattens any object into a name/value map by serializing it to JSON and reading the JSON
        /// back as a dictionary, e.g. { Id = 5, Name = "a" } gives Id="5" and Name="a". A null obj
        /// gives a null dictionary, which the foreach loops of the callers cannot enumerate, and a
        /// property holding a nested object or array cannot be read as a string, so Newtonsoft
        /// throws.
        /// </summary>
        public static Dictionary<string, TValue> ToDictionary<TValue>(object obj)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, TValue>>(JsonConvert.SerializeObject(obj));
        }
    }
}
