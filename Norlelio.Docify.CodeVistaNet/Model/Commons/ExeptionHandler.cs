/*
 * Logs exceptions through the resolved ILogging service and exposes cached strings that name the
 * running IDE and this extension's version. The constructor calls
 * ServiceLocatorSingleton.Initialize before it resolves ILogging, so setup comes before the
 * lookup. Both version values live in static fields, so each is worked out once per process while
 * it stays non-empty, and every instance shares it. ExceptionHandler sends each exception to both
 * logging calls: a DomainException goes with its error code, and any other exception goes with its
 * stack trace.
 */
using EnvDTE80;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Logging.Model;
using Norlelio.Docify.Domain.Logging.UseCase;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Norlelio.Docify.CodeVistaNet.Model.Commons
{
    public class ExeptionHandler
    {
        private readonly Logger _logger;
        private readonly ILogging _loggingService;
        /// <summary>
        /// Static, so every instance reads the same cached value even though IdeVersion is an
        /// instance property.
        /// </summary>
        private static string ideVersion;
        private static string _versionAppInfo;

        public ExeptionHandler()
        {
            this._logger = NLog.LogManager.GetCurrentClassLogger();
            ServiceLocatorSingleton.Initialize();
            _loggingService = ServiceLocator.Resolve<ILogging>();
        }

        public string IdeVersion
        {
            get
            {
                if (string.IsNullOrEmpty(ideVersion))
                {
                    var dte = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;

                    // Only the exact strings listed get a year suffix. For example, "17.4" yields
                    // the DTE Name plus " 2022", while "17.10" or "15.0" fall to the default and
                    // return the Name alone.
                    switch (dte.Version)
                    {
                        case "17.0":   // VS2022
                        case "17.1":
                        case "17.2":
                        case "17.3":
                        case "17.4":
                        case "17.5":
                        case "17.6":
                        case "17.7":
                        case "17.8":
                        case "17.9":
                            ideVersion = dte.Name + " 2022";
                            break;
                        case "16.0":   // VS2019
                        case "16.1":
                        case "16.2":
                        case "16.3":
                        case "16.4":
                        case "16.5":
                        case "16.6":
                        case "16.7":
                        case "16.8":
                        case "16.9":
                        case "16.10":
                        case "16.11":
                            ideVersion = dte.Name + " 2019";
                            break;
                        default:
                            ideVersion = dte.Name;
                            break;
                    }
                }

                return ideVersion;
            }
        }

        public static string VersionAppInfo
        {
            get
            {
                // If the manifest has no Identity element or Version attribute, the field stays
                // null. The lookup then repeats on the next read, and the getter returns just
                // "Version: ".
                if (string.IsNullOrEmpty(_versionAppInfo))
                {
                    string vsixManifestPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "extension.vsixmanifest");

                    if (File.Exists(vsixManifestPath))
                    {
                        XDocument vsixManifest = XDocument.Load(vsixManifestPath);
                        XNamespace ns = "http://schemas.microsoft.com/developer/vsx-schema/2011";
                        _versionAppInfo = vsixManifest.Descendants(ns + "Identity").FirstOrDefault()?.Attribute("Version")?.Value;
                    }
                    else
                    {
                        _versionAppInfo = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                }

                return "Version: " + _versionAppInfo;
            }
        }


        protected async void ExceptionHandler(Exception ex)
        {
            if (ex is DomainException domainException)
            {
                // For domain errors the ErrorModel carries the exception's ErrorCode and message;
                // the other branch passes the message and the stack trace in those positions.
                var errorMessage = new ErrorModel(ErrorType.Internal, domainException.ErrorCode, ex.Message);
                _loggingService.LogError(errorMessage);
                _loggingService.SplunkLogError(errorMessage);
            }
            else
            {
                var errorMessage = new ErrorModel(ErrorType.Exception, ex.Message, ex.StackTrace);

                _loggingService.LogError(errorMessage);
                _loggingService.SplunkLogError(errorMessage);
            }
        }
    }
}
