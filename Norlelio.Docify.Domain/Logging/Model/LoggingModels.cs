/*
 * Error and event reporting contract. ErrorType sorts an error, and ErrorModel bundles that kind
 * with its text. ILogging takes errors, telemetry events and accepted code, and it also reads and
 * writes the clipboard.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.Logging.Model;

namespace Norlelio.Docify.Domain.Logging.Model
{
    public enum ErrorType
    {
        Internal,
        Exception,
        Business,
        SystemError,
        Handler,
        Other
    }

    /// <summary>
    /// One error to report: its kind, then either (error code, message) or (message, stack trace).
    /// </summary>
    public class ErrorModel
    {
        /// <summary>
        /// The properties are get-only, so an ErrorModel cannot be changed after it is constructed.
        /// </summary>
        public ErrorModel(ErrorType type, string message, string detail)
        {
            Type = type;
            Message = message;
            Detail = detail;
        }

        public ErrorType Type { get; }
        public string Message { get; }
        public string Detail { get; }
    }
}

namespace Norlelio.Docify.Domain.Logging.UseCase
{
    public interface ILogging
    {
        /// <summary>
        /// Because other defaults to null, an event with no extra fields does not need a
        /// dictionary.
        /// </summary>
        Task LogEvent(string ideVersion, string category, string eventName, Dictionary<string, object> other = null);
        Task LogError(ErrorModel error);
        Task SplunkLogError(ErrorModel error);
        Task GitLogging(string filePath, string acceptedCode);
        Task SubmitLog();
        Task SubmitGitLogging();
        Task SetClipboard(string text);
        Task<string> GetClipboard();
        void SetWorkingFolder(string folderPath);
        void StopPolling();
    }
}
