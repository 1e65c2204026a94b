using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The progress indicator that the cancelable-operation dialog shows; Cancel cancels the operations.
    /// </summary>
    public class DialogProgressIndicator : ProgressIndicator
    {
        private readonly Action _cancel;

        public DialogProgressIndicator(Action cancel)
        {
            _cancel = cancel;
        }

        public void Cancel()
        {
            if (_cancel != null)
                _cancel();
        }
    }
}
