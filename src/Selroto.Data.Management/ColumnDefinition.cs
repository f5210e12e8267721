/*
 * Describes one table column as resolved values for its name, type, not-null flag and default
 * expression; only the name is fixed after construction.
 */
namespace Selroto.Data.Management
{
   public class ColumnDefinition : TableElement
   {
      public ColumnDefinition(ResolvedValue<string> name, ResolvedValue<string> type)
      {
         Name = name;
         Type = type;
         // Until set, the column is nullable with no default expression, and both values carry a
         // default origin.
         NotNullConstraint = DefaultValueOrigin.CreateDefaultValue(false);
         DefaultExpression = DefaultValueOrigin.CreateDefaultValue<string>(null);
      }

      public ResolvedValue<string> DefaultExpression { get; set; }
      public ResolvedValue<string> Name { get; private set; }
      public ResolvedValue<bool> NotNullConstraint { get; set; }
      public ResolvedValue<string> Type { get; set; }
   }
}
