using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Interfaces
{
    /// <summary>
    /// Find and replace both return result lists, so callers can show replacements the same way as
    /// matches.
    /// </summary>
    public interface IFindReplaceProvider
    {
        /// <summary>
        /// Retrieves a collection of <typeparamref name="IFindReplaceResult"/> that contain text
        /// that matches the described criteria.
        /// </summary>
        /// <param name="search">Prescribes the conditions to match for the target text.</param>
        /// <returns><typeparamref name="IFindReplaceResult"/> collection</returns>
        List<IFindReplaceResult> FindAll(IFindReplaceTextParams search);
        /// <summary>
        /// Returns a value indicting whether the current provider instance is capable of replacing
        /// text at a result location or not.
        /// </summary>
        bool CanReplace { get; }
        /// <summary>
        /// Replace the provided target text with the replacement text provided.
        /// </summary>
        /// <param name="search">Prescribes the target text and its replacement.</param>
        /// <returns>IFindReplaceResult collection</returns>
        List<IFindReplaceResult> ReplaceAll(IFindReplaceTextParams search);
    }
}
