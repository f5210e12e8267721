/*
 * Key converter mapping "x" to "schedule_next_x" and back.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class ScheduleNextPrefix : PrefixConverter
    {
        #region constructors

        public ScheduleNextPrefix() : base("schedule_next_")
        {
        }

        #endregion constructors
    }
}
