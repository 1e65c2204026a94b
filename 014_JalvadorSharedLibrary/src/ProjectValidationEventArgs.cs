using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Handed to the validators of a project folder choice; each validator adds its issues, and an issue
    /// added as an error keeps the choice from being accepted.
    /// </summary>
    public class ProjectValidationEventArgs : EventArgs
    {
        private readonly List<string> _issues = new List<string>();

        public ProjectValidationEventArgs(IProject project, string projectPath, FolderContent projectFolderContent, bool isInReadMode)
        {
            Project = project;
            ProjectPath = projectPath;
            ProjectFolderContent = projectFolderContent;
            IsInReadMode = isInReadMode;
        }

        public IProject Project { get; private set; }
        public string ProjectPath { get; private set; }
        public FolderContent ProjectFolderContent { get; private set; }
        public bool IsInReadMode { get; private set; }
        public bool HasError { get; private set; }

        public IEnumerable<string> Issues
        {
            get { return _issues; }
        }

        public void AddIssue(string message, bool isError)
        {
            _issues.Add(message);
            if (isError)
                HasError = true;
        }
    }
}
