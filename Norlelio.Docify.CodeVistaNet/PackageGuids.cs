/*
 * Holds the package GUID both as a string constant and as a Guid parsed from that string.
 */
using System;

namespace Norlelio.Docify.CodeVistaNet
{
    internal sealed class PackageGuids
    {
        public const string NorlelioDocifyCodeVistaNetString = "9684b3a8-faac-48e3-b637-064cd177e2cc";
        public static Guid NorlelioDocifyCodeVistaNet = new(NorlelioDocifyCodeVistaNetString);
    }
}
