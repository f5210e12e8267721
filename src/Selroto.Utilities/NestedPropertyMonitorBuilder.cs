/*
 * Builds a chain of property-monitoring steps through a fluent API. StartingAt wraps the root
 * object in a first step. Each Via appends an intermediate step that reads one property from the
 * previous object. Monitor appends the last getter plus a final step and returns the monitor.
 * Every builder carries the shared first step so the finished monitor can start and stop the whole
 * chain from its head. Each new step is linked to the previous one as soon as it is created.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Selroto.Utilities
{
    public static class NestedPropertyMonitor
    {
        public static NestedPropertyMonitorBuilder<TRoot> StartingAt<TRoot>(TRoot root) where TRoot : class, INotifyPropertyChanged
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            var firstStep = new NestedPropertyMonitoringSteps.FirstNestedPropertyMonitoringStep<TRoot>(root);
            // The first step is also the upstream step for the first Via or Monitor call, so it is
            // passed in both roles.
            return new NestedPropertyMonitorBuilder<TRoot>(firstStep, firstStep);
        }
    }

    public class NestedPropertyMonitorBuilder<TParent> where TParent : class, INotifyPropertyChanged
    {
        readonly NestedPropertyMonitoringSteps.IFirstNestedPropertyMonitoringStep firstStep;
        readonly NestedPropertyMonitoringSteps.UpstreamNestedPropertyMonitoringStep<TParent> previousStep;

        internal NestedPropertyMonitorBuilder(NestedPropertyMonitoringSteps.IFirstNestedPropertyMonitoringStep firstStep,
            NestedPropertyMonitoringSteps.UpstreamNestedPropertyMonitoringStep<TParent> previousStep)
        {
            this.firstStep = firstStep;
            this.previousStep = previousStep;
        }

        /// <summary>
        /// Intermediate property types must be reference types raising PropertyChanged because the
        /// chain continues from them. The null checks throw before any step is created or linked.
        /// </summary>
        public NestedPropertyMonitorBuilder<TProperty> Via<TProperty>(Func<TParent, TProperty> getter, string propertyName) where TProperty : class, INotifyPropertyChanged
        {
            if (getter == null)
            {
                throw new ArgumentNullException("getter");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            var intermediateStep = CreateIntermediateStep(getter, propertyName);
            return new NestedPropertyMonitorBuilder<TProperty>(firstStep, intermediateStep);
        }

        public NestedPropertyMonitorBuilder<TImmutableProperty> Via<TChangingProperty, TImmutableProperty>(Func<TParent, TChangingProperty> getter, string propertyName, Func<TChangingProperty, TImmutableProperty> skippedPropertyGetter)
            where TImmutableProperty : class, INotifyPropertyChanged
        {
            if (getter == null)
            {
                throw new ArgumentNullException("getter");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            if (skippedPropertyGetter == null)
            {
                throw new ArgumentNullException("skippedPropertyGetter");
            }

            // Folds two hops into one step. The parent's propertyName is what this step tracks,
            // and the inner object reached through skippedPropertyGetter gets no step of its own.
            // A null intermediate value yields null instead of calling skippedPropertyGetter.
            var unreachablePropertyGetter = new Func<TParent, TImmutableProperty>(parent =>
                {
                    var instance = getter.Invoke(parent);
                    if (instance == null)
                    {
                        return default(TImmutableProperty);
                    }
                    return skippedPropertyGetter.Invoke(instance);
                });
            var intermediateStep = CreateIntermediateStep(unreachablePropertyGetter, propertyName);
            return new NestedPropertyMonitorBuilder<TImmutableProperty>(firstStep, intermediateStep);
        }

        /// <summary>
        /// The monitored value may be any type, value types included, since nothing is chained
        /// after it.
        /// </summary>
        public NestedPropertyMonitor<TProperty> Monitor<TProperty>(Func<TParent, TProperty> getter, string propertyName)
        {
            if (getter == null)
            {
                throw new ArgumentNullException("getter");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            var intermediateStep = CreateIntermediateStep(getter, propertyName);
            var finalStep = new NestedPropertyMonitoringSteps.FinalNestedPropertyMonitoringStep<TProperty>();
            // The monitor subscribes to the final step in its constructor. The chain is linked to
            // the final step and started only after that, so any change raised while starting
            // already reaches the monitor.
            var notifier = new NestedPropertyMonitor<TProperty>(firstStep, finalStep);

            intermediateStep.SetNextStep(finalStep);
            firstStep.Start();
            return notifier;
        }

        NestedPropertyMonitoringSteps.IntermediateNestedPropertyMonitoringStep<TParent, TProperty> CreateIntermediateStep<TProperty>(
            Func<TParent, TProperty> getter, string propertyName)
        {
            var intermediateStep = new NestedPropertyMonitoringSteps.IntermediateNestedPropertyMonitoringStep<TParent, TProperty>(getter, propertyName);
            previousStep.SetNextStep(intermediateStep);
            return intermediateStep;
        }
    }
}
