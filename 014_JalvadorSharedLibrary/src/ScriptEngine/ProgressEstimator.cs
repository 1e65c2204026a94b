using System;

namespace Jalvador.SharedLibrary.ScriptEngine
{
    /// <summary>
    /// Maps the progress of one piece of work (a script run for one device, say) into its share
    /// of an overall progress: the work's start and the size of its share are given, and each
    /// report of done out of total is passed on as start + share * done / total.
    /// </summary>
    public class ProgressEstimator
    {
        private readonly Action<double> _onProgress;

        public double Start { get; private set; }
        public double Range { get; private set; }

        public ProgressEstimator(Action<double> onProgress, double start, double range)
        {
            _onProgress = onProgress;
            Start = start;
            Range = range;
        }

        /// <summary>Reports done out of total; done is kept within 0..total.</summary>
        public void Report(double done, double total)
        {
            done = Math.Max(0, Math.Min(done, total));
            if (_onProgress != null)
                _onProgress(Start + (total > 0 ? Range * done / total : Range));
        }
    }
}
