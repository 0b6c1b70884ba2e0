/*
 * Numeric IDs for the package's commands and menu group; GenerateComment is the ID
 * CommentCodeCommand binds to.
 */
namespace Norlelio.Docify.CodeVistaNet
{
    internal sealed class PackageIds
    {
        public const int MyCommand = 0x0100;
        public const int MyMenuGroup = 0x0001;
        public const int GenerateComment = 0x0102;
        public const int InlineChat = 0x0101;
    }
}
