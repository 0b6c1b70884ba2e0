/*
 * Shapes for the paged list of prompt templates. A wrapper pairs one page of templates with
 * metadata giving the total, the page number and the page size. The contract fetches one page,
 * filtered by name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.PromptLibrary.Model;

namespace Norlelio.Docify.Domain.PromptLibrary.Model
{
    public class PromptLibraryDataWrapper
    {
        public List<PromptLibraryData> Data { get; set; }
        public PromptLibraryMetadata Metadata { get; set; }
    }

    /// <summary>
    /// One prompt template; Code is "PL" followed by its number.
    /// </summary>
    public class PromptLibraryData
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Template { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Tags is a list, so one template can be filed under several tags. CreatedAt and UpdatedAt
        /// are DateTime values, which carry no offset.
        /// </summary>
        public List<string> Tags { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class PromptLibraryMetadata
    {
        public int Total { get; set; }
        public int Page { get; set; }
        public int Size { get; set; }
    }
}

namespace Norlelio.Docify.Domain.PromptLibrary.UseCase
{
    public interface IPromptLibraryUseCase
    {
        Task<PromptLibraryModel> GetPromptLibrary(int page, int size, string name);
    }
}
