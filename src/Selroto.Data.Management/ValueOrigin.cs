/*
 * An empty base for the origin objects, such as TextSpan, that ResolvedValue carries.
 */
namespace Selroto.Data.Management
{
    public abstract class ValueOrigin
    {        
    }
}
