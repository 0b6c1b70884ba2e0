/*
 * A registration attribute for a Visual Studio package. Register writes a registry key named
 * ToolboxControlsInstaller followed by a backslash and the assembly's full name. The key holds the
 * given name as its default value, the code base, and WPFControls set to "1" when the flag is on.
 * Unregister removes that same key.
 */
using System;
using System.Globalization;
using Microsoft.VisualStudio.Shell;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Adds a ToolboxControlsInstaller key for the assembly, so Visual Studio installs its toolbox
    /// controls (the VS SDK's toolbox-control template).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal sealed class ProvideToolboxControlAttribute : RegistrationAttribute
    {
        private const string ToolboxControlsInstallerPath = "ToolboxControlsInstaller";
        private readonly string name;
        private readonly bool areWPFControls;

        public ProvideToolboxControlAttribute(string name, bool areWPFControls)
        {
            // Only null is rejected; an empty name is accepted and written as is.
            if (name == null)
            {
                throw new ArgumentException("name");
            }

            this.name = name;
            this.areWPFControls = areWPFControls;
        }

        public override void Register(RegistrationAttribute.RegistrationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The key's path joins the constant and the assembly's full display name, so each
            // assembly gets its own key.
            using (Key key = context.CreateKey(string.Format(CultureInfo.InvariantCulture, "{0}\\{1}",
                                                             ToolboxControlsInstallerPath,
                                                             context.ComponentType.Assembly.FullName)))
            {
                // An empty value name sets the key's default value.
                key.SetValue(string.Empty, name);
                key.SetValue("Codebase", context.CodeBase);
                // When the flag is off, no WPFControls value is written at all, rather than "0".
                if (areWPFControls)
                {
                    key.SetValue("WPFControls", "1");
                }
            }
        }

        public override void Unregister(RegistrationAttribute.RegistrationContext context)
        {
            // A null context is ignored here, whereas Register throws for it.
            if (context != null)
            {
                context.RemoveKey(string.Format(CultureInfo.InvariantCulture, "{0}\\{1}",
                                                ToolboxControlsInstallerPath,
                                                context.ComponentType.Assembly.FullName));
            }
        }
    }
}
