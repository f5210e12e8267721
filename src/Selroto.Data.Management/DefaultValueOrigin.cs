/*
 * Wraps a value in a ResolvedValue whose origin marks it as a default.
 */
namespace Selroto.Data.Management
{
   sealed class DefaultValueOrigin : ValueOrigin
   {
      public static ResolvedValue<T> CreateDefaultValue<T>(T value)
      {
         return new ResolvedValue<T>(value, new DefaultValueOrigin());
      }
   }
}
