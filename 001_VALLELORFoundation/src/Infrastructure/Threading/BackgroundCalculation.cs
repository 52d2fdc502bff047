using System;
using System.ComponentModel;
using System.Threading;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Performs calculation on a background thread.
    /// </summary>
    /// <remarks>
    /// This class derives from <see cref="BackgroundWorker"/>.  Events are handled as described therein.
    /// </remarks>
    [CSToJavaExclude("This class has a manually translated version.")]
    public class BackgroundCalculation : BackgroundWorker, ITrackCalculationProgress
    {
        private CalculationContext m_capturedContext;
        private ManualResetEvent m_waitHandle;

        /// <summary>
        /// Gets a wait handle that is signaled when the asynchronous process has completed.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get { return m_waitHandle; }
        }

        /// <summary>
        /// Gets a value indicating whether the calculation has been interrupted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if cancellation has been requested; otherwise, <c>false</c>.
        /// </value>
        public new bool CancellationPending
        {
            // Exposes the base flag as part of the ITrackCalculationProgress implementation.
            get { return base.CancellationPending; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundCalculation"/> class.
        /// </summary>
        public BackgroundCalculation()
        {
            // BackgroundWorker throws on ReportProgress and CancelAsync unless these flags are
            // enabled, and this class exposes both through ITrackCalculationProgress.
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            // The context is copied on the constructing thread. Later changes made there are not
            // seen by the worker unless CaptureCalculationContext is called again before starting.
            CaptureCalculationContext();

            m_waitHandle = new ManualResetEvent(false);
        }

        /// <summary>
        /// Captures the calculation context for use when performing the calculation.
        /// The calculation context is automatically captured when the <see cref="BackgroundCalculation"/> is constructed.
        /// </summary>
        public void CaptureCalculationContext()
        {
            // The worker reads the captured copy when it starts, so the copy must not be replaced
            // during a run.
            if (IsBusy)
            {
                throw new InvalidOperationException(CoreLocalization.CannotCaptureCalculationContextWhileRunning);
            }

            m_capturedContext = CopyForAnotherThread.Copy(CalculationContext.Instance);
        }

        /// <summary>
        /// Raises the <see cref="E:System.ComponentModel.BackgroundWorker.DoWork"></see> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.DoWorkEventArgs"></see> that contains the event data.</param>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Installed before the DoWork handlers run, so the calculation uses the captured copy
            // instead of whatever context the worker thread had.
            CalculationContext.Instance = m_capturedContext;
            base.OnDoWork(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.ComponentModel.BackgroundWorker.RunWorkerCompleted"></see> event.
        /// </summary>
        /// <remarks>
        /// This is called after the <see cref="E:System.ComponentModel.BackgroundWorker.DoWork"></see> event handler sets the e.Result property, notifies the caller of its completion.
        /// This should be overridden in a derived class to send the result property to a caller.
        /// </remarks>
        /// <param name="e">A <see cref="T:System.ComponentModel.RunWorkerCompletedEventArgs"></see> that contains the event data.</param>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            // Signaled only after the RunWorkerCompleted handlers return, so a waiter sees their
            // effects.
            m_waitHandle.Set();
        }

        /// <summary>
        /// Reports the progress.
        /// </summary>
        /// <param name="percentProgress">The percent progress.</param>
        /// <param name="additionalInformation">The additional information.</param>
        public new void ReportProgress(int percentProgress, System.Object additionalInformation)
        {
            base.ReportProgress(percentProgress, additionalInformation);
        }
    }
}
