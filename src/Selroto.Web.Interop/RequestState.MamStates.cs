namespace Selroto.Web.Interop
{
    /// <summary>
    /// State of an running Transfer Media job.
    /// </summary>
    public enum RequestState
    {
        //keep exactly same order as defined in MAM
        Scheduling,
        Pending,
        Waiting,
        Preparing,
        Active,
        Completed,
        Fatal,
        Cancel,
        Canceling,
        Canceled,
        /// <summary>
        /// Values are implicit, so Scheduling is 0 and Failed is 10; inserting a member shifts
        /// every later value.
        /// </summary>
        Failed
    }
}
