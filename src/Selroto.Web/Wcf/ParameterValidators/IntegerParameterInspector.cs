/*
 * Checks, before an operation runs, that one argument chosen by position parses as an int. If it
 * does not, it throws an HttpErrorDocumentException with status 400, which
 * ErrorDocumentErrorHandler turns into the reply. Any other exception raised during the check is
 * logged, along with the request URI when available, and the call goes ahead.
 */
using System;
using System.Net;
using System.Reflection;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using Selroto.Utilities.Logging;
using Selroto.Web.Wcf.Exceptions;

namespace Selroto.Web.Wcf.ParameterValidators
{
    public class IntegerParameterInspector : IParameterInspector
    {

        private readonly string parameterName;
        private readonly int parameterIndex;

        public IntegerParameterInspector(ParameterInfo parameter)
        {
            this.parameterIndex = parameter.Position;
            this.parameterName = parameter.Name;
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }

        /// <summary>
        /// Only the 400 exception reaches the caller. Other failures, such as a position outside
        /// the inputs array, are logged and do not block the call. The returned Guid is the
        /// correlation state, which AfterCall ignores.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            try
            {
                Validate(operationName, inputs);
            }
            catch (HttpErrorDocumentException)
            {
                throw;
            }
            catch (Exception ex)
            {
                AppLog.Warning("Parameter integer validation failed: " + ex.Message);
                AppLog.Debug(ex.ToString());
                try
                {
                    var context = WebOperationContext.Current;
                    if (context != null)
                    {
                        AppLog.Debug(context.IncomingRequest.UriTemplateMatch.RequestUri.ToString());
                    }
                } 
                catch {}
            }
            return Guid.NewGuid();
        }

        private void Validate(string operationName, object[] inputs)
        {
            // if not valid, answer with 400 bad request
            int value;
            // A non-string input becomes null and int.TryParse fails on null, so it is rejected
            // like bad text. For example, "12" passes, while "12a" or a boxed int argument is
            // rejected.
            var input = inputs[parameterIndex] as string;
            if (!int.TryParse(input, out value))
            {
                var uriTemplate = string.Empty;
                var context = WebOperationContext.Current;
                if (context != null && context.IncomingRequest.UriTemplateMatch != null)
                {
                    // This might be null in certain conditions, specifically
                    // if the error is about a METHOD being missing instead
                    // of a path not being found... (malformed RPC or invalid
                    // meth def etc.)
                    uriTemplate = context.IncomingRequest.UriTemplateMatch.Template.ToString();
                }
                throw new HttpErrorDocumentException(
                    string.Format("Parameter \"{0}\" must be an integer.", parameterName),
                    string.Format("Incorrect value: {0}. Operation: {1}. Method: {2}", input, uriTemplate, operationName))
                {
                    StatusCode = HttpStatusCode.BadRequest
                };
            }
        }

    }
}
