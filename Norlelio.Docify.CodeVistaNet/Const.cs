/*
 * Holds the extension's fixed strings in one static class: user-facing messages and placeholders,
 * the '/' action commands and '@' code targets typed in a prompt, the feedback command names with
 * their value strings, icon file names under a pack URI base, two color strings and a block
 * message kind enum. Being const, each string is copied at compile time into every assembly that
 * uses it, so changing a value needs those assemblies rebuilt as well.
 */
namespace Norlelio.Docify.CodeVistaNet;

/// <summary>
/// Kinds of message block; with no explicit values they number 0, 1 and 2 in declaration order, so
/// reordering them changes any stored or compared integer.
/// </summary>
public enum BlockMessageType
{
    Citation,
    Text,
    Code,
}

public static class Const
{
    public const string QuotaLimit = "You have reached the quota limit. Please contact your administrator to increase your quota.";

    public const string TOKEN_RATE_LIMIT = "Request have exceeded token rate limit. Please try again later.";

    public const string MISMATCH_SOCKETID = "You are logged in on another IDE or a new instance of the IDE.";

    public const string ProcessingMessage = "Thinking...";

    /// <summary>
    /// Six-digit '#RRGGBB' color text rather than a Color or Brush value, so a consumer has to
    /// convert it before use.
    /// </summary>
    public const string BackgroundEnabled = "#3B82F6";

    public const string BackgroundDisabled = "#93a2ba";

    /// <summary>
    /// The '@' prefix matches the hint in PlaceHolder that '@' marks code targets, while the '/'
    /// commands below mark actions.
    /// </summary>
    public const string CurrentFile = "@current_file";

    public const string SelectedCode = "@selected_code";

    public const string WebSearch = "/web_search";

    public const string Explain = "/explain";

    public const string Fix = "/fix";

    public const string AutoFix = "/autofix";

    public const string FeedBackBug = "/feedback_bug";

    public const string FeedbackFeature = "/feedback_feature";

    public const string FeedBackTicket = "/feedback_support_ticket";

    public const string FeedBackComment = "/feedback_comments";

    /// <summary>
    /// These four value strings follow the same order as the four feedback commands above: bug,
    /// feature, support ticket, comments.
    /// </summary>
    public const string FeedBackBugValue = "feedbackReportBug";

    public const string FeedbackFeatureValue = "feedbackFeatureRequest";

    public const string FeedBackTicketValue = "feedbackSupportTicket";

    public const string FeedBackCommentValue = "feedbackGeneralComments";

    public const string PlaceHolder = "Prompt a question or a task. Use '/' for common actions and '@' for code targets";

    public const string PlaceHolderErrorListCodeContext = "Search by keyword or task code";

    public const string Search = "Search by keyword or chat name...";

    public const string SearchPromptLibrary = "Search";

    public const string Source = "snippet_code";

	public const string RatingMessage = "RatingAIResponse";

	public const string CrossCheckMessage = "Cross checking...";

	public const string CrossCheckHeader = "This is the result after cross check with Google search";

	/// <summary>
	/// Pack URI base that ends in '/', so an icon file name is appended directly, e.g. ICON_RESOURCE +
	/// "ic_like.png".
	/// </summary>
	public const string ICON_RESOURCE = "pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/";

	/// <summary>
	/// Each like and dislike icon has a plain and an '_active' name; appended to ICON_RESOURCE,
	/// ICON_DISLIKE_ACTIVE yields a URI ending in 'icons/ic_dislike_active.png'.
	/// </summary>
	public const string ICON_DISLIKE = "ic_dislike.png";

	public const string ICON_DISLIKE_ACTIVE = "ic_dislike_active.png";

	public const string ICON_LIKE = "ic_like.png";

	public const string ICON_LIKE_ACTIVE = "ic_like_active.png";

	public const string NonAi_EndPointIN = "https://assistant-portal.example";

	public const string ICON_CROSS_CHECK = "ic_cross_check.png";

	public const string DeleteConversationSuccessfully = "Delete successfully";

	public const string DeleteConversationError = "You can't delete the conversation which's being selected";

	public const string RenameConversationSuccessfully = "Rename successfully";

	public const string NameConversationNotEmpty = "Conversation name cannot be empty";

	public const string FeedBackSuccess = "Your feedback is sent successfully";

    public const string FeedBackOutOfQuota = "Run out feedback quota, could not send message";

    public const string FeedBackFileLarge = "File size more than 10 MB";

    public const string FeedBackMessageEmpty = "Your feedback must not be empty";

    /// <summary>
    /// The text repeats '/web_search' literally instead of using WebSearch, so renaming that
    /// command means editing this message too.
    /// </summary>
    public const string WebSearchMessageEmpty = "Your prompt after /web_search must not be empty";

    public const string FixAndExplainNotEmpty = "Please insert at least one context (file, selected code, funtion, or class) to continue.";

    public const string MessageMultipleAction = "You can only have one action in a message";

    public const string MessageOneGeneralScope = "You can only only get one general scope";

    public const string MessagIndexFile = "We are indexing your file";

    public const string MessagPromptLibrarySuccess = "Prompt template is applied";

    public const string MessagCrossCheckError = "CodeVista is still busy working on your previous request";

    /// <summary>
    /// A fully qualified type name held as text, so the compiler does not check that such a type
    /// exists.
    /// </summary>
    public const string ProjectPython = "Microsoft.VisualStudioTools.Project.Automation.OAVSProject";

	public const string MessageEmpty = "Please provide message";

	public const string MessageConfirmClose = "Are you sure you want to close Inline Chat?";

	public const string MessageConfirmChange = "Do you want to close the current chat to open a new one?";

	public const string TitleMessageConfirm = "Confirm Message";

	public const string MessageOpen = "Please open CodeVista for the first time to use the inline chat feature.";

	public const string PlaceHolderInlineChat = "CodeVista Inline Chat - Click to enter a prompt";
}
