/*
 * Predicate that matches parsed nodes whose tag is exactly "entry", compared case-sensitively.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Predicates
{
    using System;
    using Selroto.Mse.MseClient.XmlParser;

    public class IsEntry : IBindPredicate<VdomParser>
    {
        public bool SatisfiesPredicate(VdomParser xmlParser)
        {
            return xmlParser.NodeTag.Equals("entry");
        }
    }
}
