namespace Selroto.VizProtocol
{
    // Just here to make FxCop happy.
    internal static class ImplicitUses
    {
        /// <summary>
        /// Never called to do work; it only references the two factory methods so they count as
        /// used.
        /// </summary>
        internal static void SurrogateForExternalCode()
        {
            LocalViz.CreateLocalVizClient().Dispose();
            LocalViz.CreateLocalVizCommandChannel().Dispose();
        }
    }
}
