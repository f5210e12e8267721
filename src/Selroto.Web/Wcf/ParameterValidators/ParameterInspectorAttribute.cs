/*
 * A base attribute for WCF operation behaviors that attach a parameter inspector to one parameter
 * of the operation's synchronous method. The constructor used picks how that parameter is chosen:
 * the first one, one by position, one by name, or a custom delegate. ApplyDispatchBehavior runs
 * that selector and passes the result to the subclass's factory. ArgumentMustBeIntegerAttribute
 * uses this to attach an IntegerParameterInspector.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Selroto.Utilities.Logging;

namespace Selroto.Web.Wcf.ParameterValidators
{
    public abstract class ParameterInspectorAttribute : Attribute, IOperationBehavior
    {
        private readonly ParameterSelector selector;

        protected abstract IParameterInspector CreateParameterInspector(MethodInfo method, ParameterInfo parameter);

        protected ParameterInspectorAttribute()
        {
            this.selector = m => m.GetParameters().FirstOrDefault();
        }

        protected ParameterInspectorAttribute(int parameterIndex)
        {
            // ElementAt throws when the index is past the last parameter; ApplyDispatchBehavior
            // catches that and skips the inspector.
            this.selector = m => m.GetParameters().ElementAt(parameterIndex);
        }

        protected ParameterInspectorAttribute(string parameterName)
        {
            this.selector = m => m.GetParameters().Where(p => p.Name == parameterName).FirstOrDefault();
        }

        protected ParameterInspectorAttribute(ParameterSelector parameterSelector)
        {
            this.selector = parameterSelector;
        }

        #region IOperationBehavior

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            var method = operationDescription.SyncMethod;
            ParameterInfo info = null;
            try
            {
                // A selector that throws or returns null leaves the operation without an
                // inspector, and only warnings are logged. This covers a method with no
                // parameters, or a name that matches no parameter.
                info = selector(method);
            }
            catch(Exception ex)
            {
                AppLog.Warning("Parameter validation failed.");
                AppLog.Debug(ex.ToString());
            }

            if (info == null)
            {
                AppLog.Warning("Invalid parameter validation");
                return;
            }

            var inspector = CreateParameterInspector(method, info);
            dispatchOperation.ParameterInspectors.Add(inspector);
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(OperationDescription operationDescription)
        {
        }

        #endregion
    }

    public class ArgumentMustBeIntegerAttribute : ParameterInspectorAttribute
    {
        public ArgumentMustBeIntegerAttribute()
        {
        }

        public ArgumentMustBeIntegerAttribute(int parameterIndex)
            : base(parameterIndex)
        {
        }

        public ArgumentMustBeIntegerAttribute(string parameterName)
            : base(parameterName)
        { 
        }

        protected override IParameterInspector CreateParameterInspector(MethodInfo method, ParameterInfo parameter)
        {
            // The inspector uses the parameter's position, not the MethodInfo, to find the
            // argument at call time.
            return new IntegerParameterInspector(parameter);
        }
    }

}
