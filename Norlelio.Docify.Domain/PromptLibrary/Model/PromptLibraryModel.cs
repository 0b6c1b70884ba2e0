/*
 * Prompt-library response extending ResponseBase, carrying a data wrapper and declaring an
 * unraised PropertyChanged event.
 */
using System.ComponentModel;
using Norlelio.Docify.Domain.Common;
using Norlelio.Docify.Domain.NewConversation.Model;

namespace Norlelio.Docify.Domain.PromptLibrary.Model;

public class PromptLibraryModel : ResponseBase
{
    public PromptLibraryDataWrapper DataWrapper { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
