/*
 * Callback signatures for importer events: one carries ImporterEvents, one a string-to-long
 * dictionary, one a single long.
 */
using System.Collections.Generic;

namespace Selroto.GH.Importer.Library
{
    public delegate void StatusUpdateHandler(object sender, ImporterEvents e);

    public delegate void TargetInfoUpdateHandler(object sender, Dictionary<string, long> e);

    public delegate void TotalStepCountSender(object sender, long e);
}
