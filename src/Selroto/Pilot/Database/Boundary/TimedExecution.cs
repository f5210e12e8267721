namespace Selroto.Pilot.Database.Boundary
{
    /// <summary>
    /// One timed call of a VerifyingConnection: which back end ran which method, for how many
    /// milliseconds.
    /// </summary>
    public class TimedExecution
    {
        public string ImplementingClass { get; set; }

        public string MethodName { get; set; }

        public long Duration { get; set; }
    }
}
