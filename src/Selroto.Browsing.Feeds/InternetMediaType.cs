/*
 * Parses a media type string into a lowercased type/subtype part and a dictionary of parameters,
 * so two types can be compared with IsSubsetOf; the raw string is kept only for ToString.
 */
using System.Collections.Generic;
using System.Linq;
namespace Selroto.Browsing.Feeds
{
   public class InternetMediaType
   {
      private readonly string fullType;

      public InternetMediaType(string fullTypeString)
      {
         Parameters = new Dictionary<string, string>();
         // Null becomes empty, giving an empty type and no parameters.
         fullType = fullTypeString ?? string.Empty;
         Parse(fullType.ToLowerInvariant());
      }

      public string TypeAndSubTypeWithSuffix
      {
         get; private set;
      }

      public IDictionary<string, string> Parameters
      {
         get; private set;
      }

      public override string ToString()
      {
         return fullType;
      }

      public bool IsSubsetOf(InternetMediaType otherType)
      {
         // Every parameter here must appear with an equal value in the other type, so
         // "application/atom+xml" with no parameters matches "application/atom+xml;type=entry",
         // but not the reverse.
         return TypeAndSubTypeWithSuffix == otherType.TypeAndSubTypeWithSuffix 
            && Parameters.All(param => otherType.Parameters.ContainsKey(param.Key) && otherType.Parameters[param.Key] == param.Value);
      }

      private void Parse(string typeString)
      {
         // Whitespace also ends the type, so "text/html ;q=1" yields "text/html".
         var indexOfParamsSeparator = typeString.IndexOfAny(new []{ ';', ' ', '\t', '\n', '\r'});
         TypeAndSubTypeWithSuffix = indexOfParamsSeparator == -1
            ? typeString
            : typeString.Substring(0, indexOfParamsSeparator);

         if (indexOfParamsSeparator != -1)
         {
            ParseParameters(typeString.Substring(indexOfParamsSeparator));
         }
      }

      private void ParseParameters(string substring)
      {
         var parameters = substring.Split(new []{ ';', ' ', '\t', '\n', '\r'}, System.StringSplitOptions.RemoveEmptyEntries);
         foreach (var parameter in parameters)
         {
            var indexOfValueSeparator = parameter.IndexOf('=');
            // Entries with no name before '=' are skipped, and for duplicate names the first value
            // wins; values keep any quotes as written.
            if(indexOfValueSeparator >= 1)
            {
               var name = parameter.Substring(0, indexOfValueSeparator);
               var value = parameter.Substring(indexOfValueSeparator + 1);
               if(!Parameters.ContainsKey(name))
               {
                  Parameters.Add(name, value);
               }
            }
         }
      }
   }
}
