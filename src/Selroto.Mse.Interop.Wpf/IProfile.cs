/*
 * Declares the COM-visible, IUnknown-based contract for one profile, named by GetName. It covers
 * getting and setting program and preview channels on both its Viz and Video sides, and adding,
 * removing and checking channels and their output hosts. It also covers sending commands or
 * requests to a channel, cleanup at channel, show or profile scope, listeners for last-element and
 * program-status changes, and arming and firing elements on channels.
 */
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [GuidAttribute("0BDD47FF-3EDE-4C1F-ADB7-B287FFF452E6"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProfile
    {
        /// <summary>
        /// Because the interface is IUnknown-based, COM callers bind to members by declaration
        /// order, so reordering or inserting members changes the slots that existing callers use.
        /// </summary>
        string  GetName();
	    string  GetVizProgramChannel();
	    void    SetVizProgramChannel(string newChannel);

	    string  GetVizPreviewChannel();
	    void    SetVizPreviewChannel(string newChannel);

	    string  GetVideoProgramChannel();
	    void    SetVideoProgramChannel(string newChannel);

	    string  GetVideoPreviewChannel();
	    void    SetVideoPreviewChannel(string newChannel);

        void    AddChannel(string channel);
        void    RemoveChannel(string channel);
        bool    ChannelExists(string channel);

        string  GetVizOutputs(string channel);
        /// <summary>
        /// Outputs are passed as one host-list string per channel; only the Viz side also exposes
        /// handlers, and only through a getter.
        /// </summary>
        void    SetVizOutputs(string channel, string hostList);
        string  GetVizHandlers(string channel);

        string  GetVideoOutputs(string channel);
        void    SetVideoOutputs(string channel, string hostList);

        string  GetVizChannelNames();
        string  GetVideoChannelNames();

        bool    ChannelHasOutputInMode(string channel, string mode);

        void    SendVizCommandToChannel(string channel, string cmd);

        /// <summary>
        /// Unlike SendVizCommandToChannel, this takes a listener for the response and returns an
        /// int.
        /// </summary>
        int     SendVizRequestToChannel(string channel, string cmd, IProfileCommandResponseListener commandResponseListener);

        void    CleanupChannel(string channel);
        void    CleanupShow(string showPath);
        void    CleanupProfile();

        void    ClearChannel(string channel);
        bool    RequestStatus(string channel);

        string GetLastElement(string channelName);
        /// <summary>
        /// Last-element listeners are tied either to a named channel or, through the Viz program
        /// and preview variants, to no channel name at all; each Add here has a matching Remove.
        /// </summary>
        void AddLastElementChangedListener(string channelName, ILastElementChangedListener listener);
        void RemoveLastElementChangedListener(string channelName, ILastElementChangedListener listener);
        void AddVizProgramLastElementChangedListener(ILastElementChangedListener listener);
        void AddVizPreviewLastElementChangedListener(ILastElementChangedListener listener);
        void RemoveVizProgramLastElementChangedListener(ILastElementChangedListener listener);
        void RemoveVizPreviewLastElementChangedListener(ILastElementChangedListener listener);
        void AddProgramStatusListener(IChannelStatusListener listener);
        void RemoveProgramStatusListener(IChannelStatusListener listener);

        void ArmElement (string elementPath, string channelName);
        void ArmCopyOfElement (string elementPath, string channelName);
        void UnArmChannel(string channelName);
        void UnArmElement(string elementPath);
        void UnArmAll();

        /// <summary>
        /// FireAll takes the same command and auto-clear flag as FireChannel but no channel name.
        /// </summary>
        void FireChannel(string channelName, string command, bool shouldAutoClear);
        void FireAll (string command, bool shouldAutoClear);

        void InitializeAllArmed ();
        void ReinitialiseTransitionVideoHandlers ();

        void SetExternalCursor(string path);
    }
}
