using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.CodeContext.Model;

namespace Norlelio.Docify.Domain.CodeContext.Model
{
    /// <summary>
    /// A solution file known to the code context, with what was last uploaded of it.
    /// </summary>
    public class FileModel
    {
        public string FileName { get; set; }
        public string FullFilePath { get; set; }
        public string FileHash { get; set; }
        public long FileSize { get; set; }
        public bool Indexed { get; set; }
        public bool IsFailed { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Where IndexFile was started from: a saved file, a retry of a failed one, the files ticked
    /// in the code context panel, or an automatic sync of every known file.
    /// </summary>
    public enum ActionType
    {
        index,
        Retry,
        FromSettingPaged,
        FromSettingAuto
    }

    /// <summary>
    /// The auto-sync switch button as the code context panel stores it: its knob's alignment,
    /// Left (0) when off and Right (2) when saved files are synced automatically.
    /// </summary>
    public enum AutoSyncType
    {
        none = 0,
        button = 2
    }

    public enum SyncUploadState
    {
        None,
        Syncing,
        Synced
    }

    public enum SyncIndexState
    {
        None,
        Syncing,
        Indexed,
        Failed
    }

    /// <summary>
    /// The outcome of one IndexFile call, file by file.
    /// </summary>
    public class SolutionFileStateModel
    {
        public List<FileModel> ListFileUnChange { get; set; } = new List<FileModel>();
        public List<FileModel> ListFileRemove { get; set; } = new List<FileModel>();
        public List<FileModel> ListFileFailed { get; set; } = new List<FileModel>();
        public List<FileModel> ListFileSuccess { get; set; } = new List<FileModel>();
    }

    /// <summary>
    /// One @-mention: an indexed symbol, the current file or the selected code.
    /// </summary>
    public class SearchCodeContextModel
    {
        public string UniqueName { get; set; }
        public string SymbolId { get; set; }
        public string FullFilePath { get; set; }
    }

    public class MarkedText
    {
        public string DisplayText { get; set; }
        public string SymbolId { get; set; }
        public int StartPos { get; set; }
        public int EndPos { get; set; }
    }

    /// <summary>
    /// The message before and after an edit with the marked spans; Message is the message after
    /// the edit with any span the edit cut into removed whole.
    /// </summary>
    public class MessageMarkedText
    {
        public string OldHumanMessage { get; set; }
        public string NewHumanMessage { get; set; }
        public List<MarkedText> MarkedTexts { get; set; }
        public string Message { get; set; }
    }
}

namespace Norlelio.Docify.Domain.CodeContext.UseCase
{
    public interface ICodeContextUseCase
    {
        Task<SolutionFileStateModel> IndexFile(List<FileModel> files, ActionType actionType);
        Task UpdateIndexedStatusQueue(string socketResponse, bool isIndexSuccess);
        Task Delete(string fullFilePath);
        Task<List<FileModel>> GetListFileIndexeds();
        Task<List<FileModel>> GetListFileIndexErrors(string fileName);
        SyncUploadState SyncUploadStateCodeContext();
        SyncIndexState SyncStateIndexCodeContext();
        AutoSyncType GetAutoSyncState();
        void SaveAutoSync(int autoSyncType);
        Task<bool> IsAllowFileType(string fileName);
        void SetWorkingFolder(string folderPath);
        Task<List<SearchCodeContextModel>> GetListCodeContext(string textSearch, bool isShowCurrentFile, bool isShowSelectedCode);
        Task<SearchCodeContextModel> GetCodeContext(string name);
        MessageMarkedText UpdateMarkIndexText(MessageMarkedText messageMarkedText);
    }
}
