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
        private double _total = 1;
        private double _done;

        public double Start { get; private set; }
        public double Range { get; private set; }

        public ProgressEstimator(Action<double> onProgress, double start, double range)
        {
            _onProgress = onProgress;
            Start = start;
            Range = range;
        }

        /// <summary>Sets how many steps the work is expected to take.</summary>
        public void SetTotal(double total)
        {
            _total = total;
            Report(_done, _total);
        }

        /// <summary>One more step (or several) of the expected total is done.</summary>
        public void Step(double steps = 1)
        {
            Report(_done + steps, _total);
        }

        /// <summary>Reports done out of total; done is kept within 0..total.</summary>
        public void Report(double done, double total)
        {
            _total = total;
            _done = Math.Max(0, Math.Min(done, total));
            if (_onProgress != null)
                _onProgress(Start + (total > 0 ? Range * _done / total : Range));
        }
    }
}
