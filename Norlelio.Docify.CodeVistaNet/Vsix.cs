/*
 * Holds the extension's identity and display metadata as compile-time constants. Code that reads
 * them gets the values copied in at build time, so changing one means rebuilding that code.
 */
namespace Norlelio.Docify.CodeVistaNet
{
	internal sealed class Vsix
	{
		/// <summary>
		/// The identifier joins the namespace text with a fixed GUID-formatted suffix.
		/// </summary>
		public const string Id = "Norlelio.Docify.CodeVistaNet.f537003b-c577-4e65-95fb-dc738c487ec2";
		public const string Name = "ALRATRA-NORLELIO";
		public const string Description = @"CodeVista is a cutting-edge AI tool developed by the AI Center at NORLELIO Software that enhances coding efficiency. It offers smart code suggestions, autocompletes lines, and generates functions based on context and comments. Supporting various programming languages and integrating seamlessly with IDEs like Visual Studio Code, CodeVista accelerates development, reduces boilerplate code, and minimizes errors. Ideal for both experienced developers and beginners, it provides real-time guidance and examples.";
		public const string Language = "en-US";
		public const string Version = "1.1.0";
		public const string Author = "ALRATRA-NORLELIO";
		public const string Tags = "Visual Studio, Extension";
	}
}
