/*
 * Maps controller program types and file names to an icon pack URI and a display description,
 * using one static table of descriptors. Each lookup takes the first table entry that matches and
 * falls back to entry 0, the unknown-file row, when nothing matches. Lookups by type and by file
 * name use different keys of the same rows, so row order matters. The two project-file rows have
 * type invalid, so a lookup by type never reaches them, because row 0 matches first.
 */
using System;
using System.Linq;

using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    public static class FileIconConverter
    {
        /// <summary>
        /// Immutable table row holding a program type, an icon URI, the extension that file names
        /// are compared against, and the display text.
        /// </summary>
        private class FileTypeDescriptor
        {
            public readonly ProgramType_t _type;
            public readonly string _imageUri;
            public readonly string _extension;
            public readonly string _description;

            public FileTypeDescriptor(ProgramType_t type, string imageUri, string extension, string description) 
            {
                _type = type;
                _imageUri = imageUri;
                _extension = extension;
                _description = description;
            }
        };

        /// <summary>
        /// Row 0 is the fallback for every lookup and must stay first. FIFO and temp files share
        /// ".tmp", so a match by file name stops at the FIFO row; both rows use the same icon.
        /// </summary>
        static FileTypeDescriptor[] _descriptors = new FileTypeDescriptor[] {
            new FileTypeDescriptor(ProgramType_t.invalid, "pack://application:,,,/JalvadorSharedLibrary;component/Images/File.png", "", "Unknown"),
            new FileTypeDescriptor(ProgramType_t.binary, "pack://application:,,,/JalvadorSharedLibrary;component/Images/File.png", "", "Binary"),
            new FileTypeDescriptor(ProgramType_t.basic, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramBASIC.png", ".bas", "BASIC"),
            new FileTypeDescriptor(ProgramType_t.encryptedBasic, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramEncryptedBASIC.png", ".enc", "Encrypted BASIC"),
            new FileTypeDescriptor(ProgramType_t.GCode, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramGCODE.png", ".gco", "G-code"),
            new FileTypeDescriptor(ProgramType_t.textFile, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramTEXT.png", ".txt", "Text"),
            new FileTypeDescriptor(ProgramType_t.mcConfig, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramMC_Config.png", "*.bas", "MC Config file"),
            new FileTypeDescriptor(ProgramType_t.iecProgram, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramIEC.png", "", "IEC"),
            new FileTypeDescriptor(ProgramType_t.iecLibrary, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramIECLibrary.png", "", "IEC"),
            new FileTypeDescriptor(ProgramType_t.fifoFile, "pack://application:,,,/JalvadorSharedLibrary;component/Images/File.png", ".tmp", "FIFO"),
            new FileTypeDescriptor(ProgramType_t.tempFile, "pack://application:,,,/JalvadorSharedLibrary;component/Images/File.png", ".tmp", "Temp file"),
            new FileTypeDescriptor(ProgramType_t.project, "pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramSystem_16.png", "", "Reserved file"),
            new FileTypeDescriptor(ProgramType_t.invalid, "pack://application:,,,/MotionPerfectV3;component/Images/FileProject2.png", ".prj", "Motion Perfect v2 project"),
            new FileTypeDescriptor(ProgramType_t.invalid, "pack://application:,,,/MotionPerfectV3;component/Images/FileProject3.png", ".mpv3prj", "Motion Perfect v3 project"),
        };

        public static string IconFromProgramType(ProgramType_t t)
        {
            return DescriptorFromProgramType(t)._imageUri;
        }

        public static string IconFromFileName(string fileName)
        {
            // Null or empty names give null, not the fallback icon, so callers must handle a
            // missing image.
            if (String.IsNullOrEmpty(fileName))
                return null; // No icon.

            // GetExtension keeps the dot, so "Main.BAS" gives ".BAS", which matches the BASIC row
            // ignoring case. A name with no extension gives "", which matches row 0 first.
            string extension = System.IO.Path.GetExtension(fileName);

            // Find first matching entry or default to unknown.
            var match = _descriptors.FirstOrDefault(d_ => 
                            (d_._extension.Length == extension.Length) &&
                            (String.Compare(d_._extension, extension, StringComparison.InvariantCultureIgnoreCase) == 0)) 
                        ?? _descriptors[0];

            return match._imageUri;
        }

        public static string DescriptionFromProgramType(ProgramType_t t)
        {
            return DescriptorFromProgramType(t)._description;
        }

        private static FileTypeDescriptor DescriptorFromProgramType(ProgramType_t t)
        {
            // This is a linear scan. For example, tempFile finds the "Temp file" row, while a type
            // with no row falls back to row 0.
            var found = _descriptors.FirstOrDefault(d => d._type == t);
            return found != null ? found : _descriptors[0];
        }
    }
}
