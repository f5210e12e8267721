using System.Reflection;

namespace Selroto.Web.Wcf.ParameterValidators
{
    /// <summary>
    /// Given a method find some interesting parameter that we should validate.
    /// </summary>
    public delegate ParameterInfo ParameterSelector(MethodInfo method);
}
