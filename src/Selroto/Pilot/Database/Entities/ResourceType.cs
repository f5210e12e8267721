/*
 * Enumerates four COM-visible resource kinds whose integer values run from zero to three.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), Flags]
    public enum ResourceType
    {
        DataElement = 0,
        Template = 1,
        SceneInfo = 2,
        ExternalId = 3
    }
}
