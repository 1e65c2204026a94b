using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Vision editor takes the first drive and anything else is ignored
    /// </summary>
    public interface IStartupProgramEditor
    {
        /// <summary>
        /// Matches the module id this editor was created for.
        /// </summary>
        int ModuleId { get; }
        /// <summary>
        /// Returns false when the drives cannot be processed by this editor.
        /// </summary>
        bool AssignDrivesForProcessing(IEnumerable<IIntelligentDrive> drives);
        bool HasChanges { get; }
        void ApplyChanges();
        WizardPageBase WizardPage { get; }
    }
}
