/*
 * Holds a parsed sequence's name, start value and increment as resolved values; all three are
 * fixed by the constructor because their setters are private.
 */
namespace Selroto.Data.Management
{
   public class SequenceDefinition
   {
      public SequenceDefinition(ResolvedValue<string> name, ResolvedValue<int> start, ResolvedValue<int> increment)
      {
         Name = name;
         Start = start;
         Increment = increment;
      }

      public ResolvedValue<int> Increment { get; private set; }

      public ResolvedValue<string> Name { get; private set; }

      public ResolvedValue<int> Start { get; private set; }
   }
}
