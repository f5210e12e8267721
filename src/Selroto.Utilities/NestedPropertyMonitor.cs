/*
 * Wraps a built chain of monitoring steps. It reads the current value and parent existence from
 * the final step and re-raises the final step's change events with itself as sender. Disposing it
 * stops the chain from its first step.
 */
using System;

namespace Selroto.Utilities
{
    public sealed class NestedPropertyMonitor<TProperty> : IDisposable
    {
        readonly NestedPropertyMonitoringSteps.IFirstNestedPropertyMonitoringStep firstStep;
        NestedPropertyMonitoringSteps.FinalNestedPropertyMonitoringStep<TProperty> finalStep;
        bool disposed = false;

        internal NestedPropertyMonitor(NestedPropertyMonitoringSteps.IFirstNestedPropertyMonitoringStep firstStep, NestedPropertyMonitoringSteps.FinalNestedPropertyMonitoringStep<TProperty> finalStep)
        {
            this.firstStep = firstStep;
            this.finalStep = finalStep;
            finalStep.MonitoredPropertyChanged += OnFinalStepMonitoredPropertyChanged;
        }

        public event EventHandler<MonitoredNestedPropertyChangedEventArgs<TProperty>> MonitoredPropertyChanged;

        public TProperty CurrentPropertyValue
        {
            get { return finalStep.CurrentPropertyValue; }
        }

        public bool DoesParentObjectExist
        {
            get { return finalStep.DoesParentObjectExist; }
        }

        /// <summary>
        /// The chain is stopped from its head. The flag also drops any change event that still
        /// reaches this monitor afterwards.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            firstStep.Stop();
        }

        private void OnFinalStepMonitoredPropertyChanged(object sender, MonitoredNestedPropertyChangedEventArgs<TProperty> e)
        {
            if (disposed)
            {
                return;
            }
            // A copy-free null check, so with no subscribers the final step's change is silently
            // ignored.
            if (MonitoredPropertyChanged != null)
            {
                MonitoredPropertyChanged(this, e);
            }
        }
    }
}
