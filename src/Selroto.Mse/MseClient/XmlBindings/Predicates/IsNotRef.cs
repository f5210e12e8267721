/*
 * Predicate that matches every parsed node except one tagged "ref", compared case-sensitively.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Predicates
{
    using System;
    using Selroto.Mse.MseClient.XmlParser;

    public class IsNotRef : IBindPredicate<VdomParser>
    {
        public bool SatisfiesPredicate(VdomParser xmlParser)
        {
            return !xmlParser.NodeTag.Equals("ref");
        }
    }
}
