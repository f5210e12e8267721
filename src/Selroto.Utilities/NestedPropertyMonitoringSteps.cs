/*
 * Watches a chain of nested properties from a root object through linked steps. The first step
 * feeds the root in, each intermediate step subscribes to PropertyChanged on its current subject
 * and passes the selected property value down, and the final step stores the end value and raises
 * MonitoredPropertyChanged. Values travel wrapped in SubjectHolder, whose Invalid state marks a
 * missing parent, as distinct from a valid holder whose subject is null. Every step must be linked
 * with SetNextStep before Start, since Start, Stop and the intermediate steps call NextStep
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;



namespace Selroto.Utilities
{
    /// <summary>
    /// Composite pattern used to support monitoring properties in chained properties (properties of a property of a property ...).
    /// </summary>
    internal static class NestedPropertyMonitoringSteps
    {
        /// <summary>
        /// Base class for each step up to and including the step before the last step in the chain of nested properties.
        /// </summary>
        internal abstract class UpstreamNestedPropertyMonitoringStep<TNextStep>
        {
            private IDownstreamMonitoringStep<TNextStep> nextStep;

            protected IDownstreamMonitoringStep<TNextStep> NextStep
            {
                get { return nextStep; }
                set { nextStep = value; }
            }

            /// <summary>
            /// Use this method to set the next monitoring step.  This method should be last operation executed on an instance of this class.
            /// </summary>
            public void SetNextStep(IDownstreamMonitoringStep<TNextStep> value)
            {
                // Permits a single link; a second call throws, so a chain built this way cannot be
                // rewired through this method.
                if (NextStep != null)
                {
                    throw new InvalidOperationException("The next step is already set.");
                }
                NextStep = value;
            }

            protected UpstreamNestedPropertyMonitoringStep()
            {

            }
        }

        /// <summary>
        /// the first step in the chain of nested properties.
        /// </summary>
        internal class FirstNestedPropertyMonitoringStep<TRoot> : UpstreamNestedPropertyMonitoringStep<TRoot>, IFirstNestedPropertyMonitoringStep
        {
            private readonly TRoot root;

            public FirstNestedPropertyMonitoringStep(TRoot root)
            {
                this.root = root;
            }

            public void Start()
            {
                // Wraps the root as valid even when it is null, so the next step sees a present
                // but null subject rather than a missing parent.
                NextStep.SetSubject(SubjectHolder<TRoot>.CreateFor(root));
            }

            public void Stop()
            {
                // Sending Invalid makes each intermediate step detach its handler and makes the
                // final step report DoesParentObjectExist as false.
                NextStep.SetSubject(SubjectHolder<TRoot>.Invalid);
            }
        }

        /// <summary>
        /// The last step in the chain.  This is the one that provides notification of changes to the property in question.
        /// </summary>
        internal class FinalNestedPropertyMonitoringStep<TProperty> : IDownstreamMonitoringStep<TProperty>
        {
            private SubjectHolder<TProperty> subjectHolder;

            public FinalNestedPropertyMonitoringStep()
            {
                // Starts Invalid, so before the chain is started CurrentPropertyValue is
                // default(TProperty) and DoesParentObjectExist is false.
                subjectHolder = SubjectHolder<TProperty>.Invalid;
            }

            public event EventHandler<MonitoredNestedPropertyChangedEventArgs<TProperty>> MonitoredPropertyChanged;

            public TProperty CurrentPropertyValue
            {
                get { return subjectHolder.Subject; }
            }

            public bool DoesParentObjectExist
            {
                get { return subjectHolder.IsValid; }
            }

            public void SetSubject(SubjectHolder<TProperty> value)
            {
                // Uses value equality, so a fresh holder with an equal value raises nothing, for
                // example when the watched property is raised again unchanged; any two Invalid
                // holders also compare equal.
                if (subjectHolder == value) return;

                SubjectHolder<TProperty> oldSubjectHolder = subjectHolder;
                subjectHolder = value;

                if (MonitoredPropertyChanged != null)
                {
                    // The old value comes from the previous holder and is default(TProperty) when
                    // that holder was Invalid.
                    var eventArgs = new MonitoredNestedPropertyChangedEventArgs<TProperty>(subjectHolder.IsValid, oldSubjectHolder.Subject, subjectHolder.Subject);
                    MonitoredPropertyChanged(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// An intermediate step in the chain of nested properties.
        /// </summary>
        internal class IntermediateNestedPropertyMonitoringStep<TParent, TProperty> : UpstreamNestedPropertyMonitoringStep<TProperty>, IDownstreamMonitoringStep<TParent>
            where TParent : class, INotifyPropertyChanged
        {
            private readonly Func<TParent, TProperty> getter;
            private readonly string propertyName;

            private SubjectHolder<TParent> subjectHolder;

            public IntermediateNestedPropertyMonitoringStep(Func<TParent, TProperty> getter, string propertyName)
            {
                this.getter = getter;
                this.propertyName = propertyName;

                subjectHolder = SubjectHolder<TParent>.Invalid;
            }

            public void SetSubject(SubjectHolder<TParent> value)
            {
                // Compares by reference rather than Equals, so a different instance that is equal
                // by value still counts as a change and the handler moves to it.
                if (subjectHolder.IsValid == value.IsValid && ReferenceEquals(subjectHolder.Subject, value.Subject)) return;

                // Detaching from the old subject before replacing it stops the old object from
                // pushing values after it leaves the chain; the new value is then pushed down at
                // once.
                UnSubscribe();
                subjectHolder = value;
                Subscribe();
                PropagatePropertyValue();
            }

            private void Subscribe()
            {
                if (subjectHolder.IsValid && subjectHolder.Subject != null)
                {
                    subjectHolder.Subject.PropertyChanged += OnMonitoredObjectPropertyChanged;
                }
            }

            private void UnSubscribe()
            {
                if (subjectHolder.IsValid && subjectHolder.Subject != null)
                {
                    subjectHolder.Subject.PropertyChanged -= OnMonitoredObjectPropertyChanged;
                }
            }

            private void OnMonitoredObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // A null or empty property name is taken as a change to every property, so it also
                // triggers propagation.
                if (e.PropertyName != propertyName && !string.IsNullOrEmpty(e.PropertyName)) return;

                PropagatePropertyValue();
            }

            private void PropagatePropertyValue()
            {
                SubjectHolder<TProperty> value = null;
                // A null subject, valid or not, sends Invalid downstream: if root.A is null, the
                // step reading A.B reports a missing parent rather than a null B.
                if (subjectHolder.IsValid && subjectHolder.Subject != null)
                {
                    value = SubjectHolder<TProperty>.CreateFor(getter(subjectHolder.Subject));
                }
                else
                {
                    value = SubjectHolder<TProperty>.Invalid;
                }
                NextStep.SetSubject(value);
            }
        }

        /// <summary>
        /// Used to support monitoring the existence of null parents and when a slot in the chain is null.
        /// </summary>
        internal class SubjectHolder<T>
        {
            /// <summary>
            /// One shared Invalid instance per T; its subject is default(T) and is never used for
            /// equality or hashing.
            /// </summary>
            public static readonly SubjectHolder<T> Invalid = new SubjectHolder<T>(false, default(T));

            private readonly bool isValid;
            private readonly T subject;

            private SubjectHolder(bool isValid, T subject)
            {
                this.isValid = isValid;
                this.subject = subject;
            }

            public bool IsValid
            {
                get { return isValid; }
            }

            public T Subject
            {
                get { return subject; }
            }

            public static SubjectHolder<T> CreateFor(T subject)
            {
                return new SubjectHolder<T>(true, subject);
            }

            #region Object Equality

            public static bool operator ==(SubjectHolder<T> left, SubjectHolder<T> right)
            {
                // The reference check comes first, so two nulls are equal; a null left side is
                // unequal, and Equals handles a null right side.
                if (ReferenceEquals(left, right)) return true;
                if (ReferenceEquals(left, null)) return false;
                return left.Equals(right);
            }

            public static bool operator !=(SubjectHolder<T> left, SubjectHolder<T> right)
            {
                return !(left == right);
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is SubjectHolder<T>)) return false;

                var other = (SubjectHolder<T>)obj;
                if (IsValid != other.IsValid) return false;
                // Two invalid holders are equal whatever they hold; valid ones compare their
                // subjects with the default comparer for T.
                if (!IsValid) return true;

                return EqualityComparer<T>.Default.Equals(Subject, other.Subject);
            }

            public override int GetHashCode()
            {
                // Hashes follow Equals: 0 for every invalid holder, 1 for a valid null subject,
                // and otherwise the subject's own hash.
                if (!IsValid) return 0;
                if (Subject == null) return 1;

                return Subject.GetHashCode();
            }

            #endregion
        }

        internal interface IFirstNestedPropertyMonitoringStep
        {
            void Start();
            void Stop();
        }

        /// <summary>
        /// Implemented by the intermediate and final steps, so an upstream step can feed either
        /// kind.
        /// </summary>
        internal interface IDownstreamMonitoringStep<TInput>
        {
            void SetSubject(SubjectHolder<TInput> value);
        }
    }
}
