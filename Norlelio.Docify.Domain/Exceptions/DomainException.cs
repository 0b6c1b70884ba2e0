using System;

namespace Norlelio.Docify.Domain.Exceptions
{
    /// <summary>
    /// A failure the user is told about, identified by one of the ErrorCode values.
    /// </summary>
    public class DomainException : Exception
    {
        public DomainException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}

namespace Norlelio.Docify.Domain.Exceptions.Constaint
{
    public static class ErrorCode
    {
        public const string ER_10005 = "ER_10005";
        public const string ER_11001 = "ER_11001";
        public const string ER_11003 = "ER_11003";
        public const string ER_14001 = "ER_14001";
        public const string ER_14002 = "ER_14002";
        public const string ER_16001 = "ER_16001";
    }
}
