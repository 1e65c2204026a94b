using System;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Interfaces
{
    /// <summary>
    /// A result can go stale after its document is edited; check IsValid or call AttemptTarget
    /// before Select.
    /// </summary>
    public interface IFindReplaceResult
    {
        /// <summary>
        /// Refernece to a icon URI display purpose
        /// </summary>
        Uri Icon { get; }
        /// <summary>
        /// The document name of this result.
        /// </summary>
        string DocumentName { get; }
        /// <summary>
        /// A loation specifying this results adddress within it's document.
        /// </summary>
        string Location { get; }
        /// <summary>
        /// Segment information describing the found text and context.
        /// </summary>
        TextSegment ContentAtLocation { get; }
        /// <summary>
        /// Initiates a select gesture on a the results specified document starting and ending
        /// it's corresponding selection over the indicate <typeparamref name="TextSegment"/>
        /// </summary>
        /// <returns>True if successful</returns>
        bool Select();
        /// <summary>
        /// Examines <paramref name="dc"/> to see if there is a reasonable match for the
        /// targeted <typeparamref name="TextSegment"/> being that it is possible the
        /// document contents have been changed. 
        /// </summary>
        /// <param name="dc">Document</param>
        /// <remarks>If a autocorrecting was needed, the document content within the range
        /// specified by <typeparamref name="TextSegment"/> will be corrected.</remarks>
        void AttemptTarget(IDocumentControl dc);
        /// <summary>
        /// Test the validity of the result object.
        /// </summary>
        /// <returns>True if valid</returns>
        bool IsValid { get; }
    }
}
