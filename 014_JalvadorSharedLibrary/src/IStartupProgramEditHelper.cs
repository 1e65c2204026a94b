/*
 * Edits a startup program section by section: read a section, replace it from lines or a single
 * string, or remove it, then call SaveChanges. IsModified and ProgramExists report state.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IStartupProgramEditHelper : IDisposable
    {
        bool IsModified { get; }
        bool ProgramExists { get; }
        string[] GetSectionContent(string sectionName);
        void SetSectionContent(string sectionName, IEnumerable<string> newContent);
        void SetSectionContent(string sectionName, string newContent);
        void RemoveSection(string sectionName);
        void SaveChanges();
    }
}
