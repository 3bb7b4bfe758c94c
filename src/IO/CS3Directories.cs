/*
 * Fixed install locations under the user's application-data folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ClimateStudio.IO
{
    public static class CS3Directories
    {
        /// <summary>The folder that holds everything installed with the application.</summary>
        public static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ClimateStudio");

        /// <summary>The vendored IfcConvert: IfcConvert.exe on Windows, IfcConvert elsewhere.</summary>
        public static string IfcConvertExecutable => Path.Combine(Root, "IfcConvert",
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "IfcConvert.exe" : "IfcConvert");
    }
}
