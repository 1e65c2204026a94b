using System;
using System.Collections.Generic;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Implementers report both the selection and the full set as model objects rather than
    /// controls. They raise the matching event when either one changes.
    /// </summary>
    public interface IActiveElementProvider
    {
        /// <summary>
        /// Gets the current selection of element including the extra which generates
        /// a list of the models (not controls), such as the active tool.
        /// </summary>
        IEnumerable<object> GetActiveElements { get; }

        /// <summary>
        /// set the selected element(s)
        /// </summary>
        void SetActiveElements(IEnumerable<object> elements);

        /// <summary>
        /// Deliver all available elements to work with.
        /// </summary>
        IEnumerable<object> GetAllElements { get; }

        /// <summary>
        /// Called when the active element has changed.
        /// </summary>
        event EventHandler ActiveElementChanged;

        /// <summary>
        /// Called when the element collection has changed.
        /// </summary>
        event EventHandler ElementCollectionChanged;
    }
}
