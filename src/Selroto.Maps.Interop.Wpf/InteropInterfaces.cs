/*
 * Declares the three COM-visible IUnknown interfaces of the maps client: a command interface that
 * MapsClientGuestModule implements, a callback interface that the module receives through its
 * guest parameters, and a read-only detail record of a named place with coordinates and location
 * fields. COM clients bind to each interface by its fixed GUID.
 */
using System.Runtime.InteropServices;

namespace Selroto.Maps.Interop.Wpf

{
    [ComVisible(true)]
    [Guid("737E7F3B-10DE-4F13-8701-6334DB0BE72B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMapsClientInterface
    {
        void Configure(string vServerName);
        void SetPreviewServer(string previewServerURI, string elementPayload, string sceneName, bool isTemplate);
        void SetXML(string vXML);
        /// <summary>
        /// The thumbnail width defaults to -1 and is passed unchanged to
        /// FullMapsClient.GetXmlAndThumbnail.
        /// </summary>
        string GetXML(int vThumbnailWidth = -1);
        void CleanUp();
    }

    [ComVisible(true)]
    [Guid("2D80594E-BC2E-46D5-BFF5-7274F299640D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMapsClientCallback
    {
        void ChangedXML(string vXML);
        void ChangedDetails();
    }

    [ComVisible(true)]
    [Guid("D02907DC-6730-48CF-ACFD-C1163CDC347A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMapsClientDetail
    {
        string Name { get; }
        string Style { get; }
        double Longitude { get; }
        double Latitude { get; }

        string Country { get; }
        string Region { get; }
        string SubRegion { get; }
        string DBName { get; }
        string Type { get; }
    }
}
