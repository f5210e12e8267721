/*
 * Holds one registered mock rule: the input kinds it applies to, its pattern and its handler
 * object. ConsiderFor checks whether the flags overlap.
 */
namespace Selroto.FenleRio.Mock
{
    public class InputHandler
    {
        public AllowedInput WhenToConsider { get; set; }
        public bool RegexMatching { get; set; }
        public string MatchingRule { get; set; }
        public object InputAction { get; set; }

        public bool ConsiderFor(AllowedInput inputType)
        {
            return (WhenToConsider & inputType) != AllowedInput.None;
        }
    }
}
