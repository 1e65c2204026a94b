using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// What a SolutionItem (in its controller domain) holds of the Solution (in the solution
    /// domain): calls through Instance cross the domain boundary.
    /// </summary>
    public class SolutionWrapper : MarshalByRefObjectWithInfiniteLeasing, IDisposable
    {
        public SolutionWrapper(Solution solution)
        {
            if (solution == null)
                throw new ArgumentNullException("solution");
            Instance = solution;
        }

        /// <summary>Null once disposed.</summary>
        public Solution Instance { get; private set; }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
