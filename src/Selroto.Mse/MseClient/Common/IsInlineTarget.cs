/*
 * Predicate that treats every parsed node whose tag is not "ref" as an inline target.
 */
namespace Selroto.Mse.MseClient.Common
{
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlParser;

    public class IsInlineTarget : IBindPredicate<VdomParser>
    {
        public bool SatisfiesPredicate(VdomParser xmlParser)
        {
            return !xmlParser.NodeTag.Equals("ref");
        }
    }
}
