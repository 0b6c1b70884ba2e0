/*
 * Shapes for checking an earlier answer against web results. The request names the answer, its
 * conversation and how many results to fetch. The reply nests the search status, the quota and the
 * citations, and each citation holds its own list of results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.CrossCheck.Model;

namespace Norlelio.Docify.Domain.CrossCheck.Model
{
    public class CrossCheckRequestModel
    {
        public string PrevAnswer { get; set; }
        public string ConvId { get; set; }
        public int NumResults { get; set; }
    }

    /// <summary>
    /// Web citations found for an earlier answer, with the quota left.
    /// </summary>
    public class CrossCheckModel
    {
        public string Message { get; set; }
        public int Status { get; set; }
        public bool Success { get; set; }
        public CrossCheckData Data { get; set; }

        public class CrossCheckData
        {
            /// <summary>
            /// The payload has its own Message beside the outer one, so the text for the call and
            /// the text for the search arrive separately.
            /// </summary>
            public bool CanSearch { get; set; }
            public string Message { get; set; }
            public int Quota { get; set; }
            public List<Citation> Citations { get; set; }
        }

        public class Citation
        {
            public string MessageId { get; set; }
            public string Summary { get; set; }
            public string Id { get; set; }
            public DateTime CreatedAt { get; set; }
            public DateTime UpdatedAt { get; set; }
            public List<CrossCheckResult> Results { get; set; }
        }

        public class CrossCheckResult
        {
            public string Title { get; set; }
            public string Link { get; set; }
            public string DisplayLink { get; set; }
            public string Snippet { get; set; }
            public string Id { get; set; }
        }
    }
}

namespace Norlelio.Docify.Domain.CrossCheck.UseCase
{
    public interface ICrossCheckUseCase
    {
        Task<CrossCheckModel> CrossCheck(CrossCheckRequestModel requestModel);
    }
}
