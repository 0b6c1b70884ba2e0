/*
 * Empty request body type; it serializes to an object with no members.
 */
namespace Norlelio.Docify.Application.Data.Entity.PromptLibrary
{
    public class PromptLibraryRequest
    {
        public PromptLibraryRequest()
        {
        }
    }
}
