/*
 * Defines a fixed catalogue of icons as one enumeration whose members carry their grouping and a
 * readable label as metadata rather than as code. Apart from None, each member is tagged with a
 * CategoryAttribute naming its group and a DescriptionAttribute giving a spaced-out label, both
 * from System.ComponentModel, so callers can read them at runtime through reflection on the enum
 * field to build grouped lists or captions. Members have no explicit numbers, so the compiler
 * assigns consecutive integers from zero in declaration order, and that order alone fixes every
 * value. Groups sit in contiguous blocks ordered alphabetically by category, and members inside
 * each block are ordered alphabetically by name, ignoring case.
 */
using System.ComponentModel;
namespace Selroto.UI.Styles {
	/// <summary>
	/// The enum is backed by int by default and has no FlagsAttribute. Its values run consecutively
	/// from 0 (None) to 208 (Transfers_MediaDownloadStart), so each value names exactly one icon,
	/// and OR-ing two members only produces some other number: 1 | 2 gives 3, which is
	/// DataOrganization_Filter. Inserting, removing or reordering a member renumbers everything
	/// after it, so any stored or transmitted numeric value would then resolve to a different icon.
	/// Renaming a member changes the text that ToString and Enum.Parse work with, even when its
	/// label stays the same.
	/// </summary>
	public enum Icon {
		/// <summary>
		/// None has value 0, so it is what default(Icon) and any unassigned field of this type
		/// hold. It carries neither attribute, so a reflection lookup for its category or
		/// description finds nothing. Code that reads the labels has to handle that absence, for
		/// example by leaving None out of grouped lists.
		/// </summary>
		None,
		/// <summary>
		/// This member has value 1. Each member's name is its category with the spaces removed,
		/// then an underscore, then its description with the spaces removed: "Data Organization"
		/// and "Database" give DataOrganization_Database. Name and label are still independent
		/// strings, so editing one does not update the other.
		/// </summary>
		[Category("Data Organization")]
		[Description("Database")]
		DataOrganization_Database,
		[Category("Data Organization")]
		[Description("Database Search")]
		DataOrganization_DatabaseSearch,
		[Category("Data Organization")]
		[Description("Filter")]
		DataOrganization_Filter,
		/// <summary>
		/// Size variants such as this "Small" one are separate members with their own values, not a
		/// modifier on DataOrganization_Filter. Choosing an icon by size therefore means choosing a
		/// different member.
		/// </summary>
		[Category("Data Organization")]
		[Description("Filter Small")]
		DataOrganization_FilterSmall,
		[Category("Data Organization")]
		[Description("View As Thumbnail Grid")]
		DataOrganization_ViewAsThumbnailGrid,
		[Category("Data Organization")]
		[Description("View As Thumbnail List")]
		DataOrganization_ViewAsThumbnailList,
		/// <summary>
		/// The Design block is the smallest group here. It holds just Design_Crop (7) and
		/// Design_Snap (8).
		/// </summary>
		[Category("Design")]
		[Description("Crop")]
		Design_Crop,
		[Category("Design")]
		[Description("Snap")]
		Design_Snap,
		/// <summary>
		/// The Files Folders Filetypes block is the largest group, with 72 members running from 9
		/// here up to FilesFoldersFiletypes_VideoSmaller at 80. Its "Attach" label is also used by
		/// Interface_Attach, so a description alone does not identify a member; here only category
		/// plus description does.
		/// </summary>
		[Category("Files Folders Filetypes")]
		[Description("Attach")]
		FilesFoldersFiletypes_Attach,
		[Category("Files Folders Filetypes")]
		[Description("Audio")]
		FilesFoldersFiletypes_Audio,
		[Category("Files Folders Filetypes")]
		[Description("Copy")]
		FilesFoldersFiletypes_Copy,
		[Category("Files Folders Filetypes")]
		[Description("Cut")]
		FilesFoldersFiletypes_Cut,
		[Category("Files Folders Filetypes")]
		[Description("Data Element And Page")]
		FilesFoldersFiletypes_DataElementAndPage,
		[Category("Files Folders Filetypes")]
		[Description("Edit")]
		FilesFoldersFiletypes_Edit,
		[Category("Files Folders Filetypes")]
		[Description("Exportt")]
		FilesFoldersFiletypes_Exportt,
		[Category("Files Folders Filetypes")]
		[Description("File")]
		FilesFoldersFiletypes_File,
		[Category("Files Folders Filetypes")]
		[Description("File Add")]
		FilesFoldersFiletypes_FileAdd,
		[Category("Files Folders Filetypes")]
		[Description("File Audio")]
		FilesFoldersFiletypes_FileAudio,
		[Category("Files Folders Filetypes")]
		[Description("File Checked")]
		FilesFoldersFiletypes_FileChecked,
		[Category("Files Folders Filetypes")]
		[Description("File Code")]
		FilesFoldersFiletypes_FileCode,
		[Category("Files Folders Filetypes")]
		[Description("File Compressed")]
		FilesFoldersFiletypes_FileCompressed,
		[Category("Files Folders Filetypes")]
		[Description("File Edit")]
		FilesFoldersFiletypes_FileEdit,
		[Category("Files Folders Filetypes")]
		[Description("File Empty")]
		FilesFoldersFiletypes_FileEmpty,
		[Category("Files Folders Filetypes")]
		[Description("File Export")]
		FilesFoldersFiletypes_FileExport,
		[Category("Files Folders Filetypes")]
		[Description("File Import")]
		FilesFoldersFiletypes_FileImport,
		[Category("Files Folders Filetypes")]
		[Description("File Legal")]
		FilesFoldersFiletypes_FileLegal,
		[Category("Files Folders Filetypes")]
		[Description("File Lock")]
		FilesFoldersFiletypes_FileLock,
		[Category("Files Folders Filetypes")]
		[Description("File Move")]
		FilesFoldersFiletypes_FileMove,
		[Category("Files Folders Filetypes")]
		[Description("File Music")]
		FilesFoldersFiletypes_FileMusic,
		[Category("Files Folders Filetypes")]
		[Description("File Picture")]
		FilesFoldersFiletypes_FilePicture,
		[Category("Files Folders Filetypes")]
		[Description("File Remove")]
		FilesFoldersFiletypes_FileRemove,
		[Category("Files Folders Filetypes")]
		[Description("File Search")]
		FilesFoldersFiletypes_FileSearch,
		[Category("Files Folders Filetypes")]
		[Description("File Spreadsheet")]
		FilesFoldersFiletypes_FileSpreadsheet,
		[Category("Files Folders Filetypes")]
		[Description("File Statistics")]
		FilesFoldersFiletypes_FileStatistics,
		[Category("Files Folders Filetypes")]
		[Description("File Tagged")]
		FilesFoldersFiletypes_FileTagged,
		[Category("Files Folders Filetypes")]
		[Description("File Text")]
		FilesFoldersFiletypes_FileText,
		/// <summary>
		/// From here the Filetype-prefixed members form their own run, starting at 37 with
		/// FilesFoldersFiletypes_FiletypeAudio.
		/// </summary>
		[Category("Files Folders Filetypes")]
		[Description("Filetype Audio")]
		FilesFoldersFiletypes_FiletypeAudio,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Code")]
		FilesFoldersFiletypes_FiletypeCode,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Compressed")]
		FilesFoldersFiletypes_FiletypeCompressed,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Empty")]
		FilesFoldersFiletypes_FiletypeEmpty,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Legal")]
		FilesFoldersFiletypes_FiletypeLegal,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Music")]
		FilesFoldersFiletypes_FiletypeMusic,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Playlist")]
		FilesFoldersFiletypes_FiletypePlaylist,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Spreadsheet")]
		FilesFoldersFiletypes_FiletypeSpreadsheet,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Statistics")]
		FilesFoldersFiletypes_FiletypeStatistics,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Story With Picture")]
		FilesFoldersFiletypes_FiletypeStoryWithPicture,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Story With Video")]
		FilesFoldersFiletypes_FiletypeStoryWithVideo,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Tagged")]
		FilesFoldersFiletypes_FiletypeTagged,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Text")]
		FilesFoldersFiletypes_FiletypeText,
		[Category("Files Folders Filetypes")]
		[Description("Filetype Trioshow")]
		FilesFoldersFiletypes_FiletypeTrioshow,
		/// <summary>
		/// FileVideo (51) comes after the whole Filetype run rather than beside the other File
		/// members. With case ignored, "filetype" sorts before "filevideo" because t precedes v.
		/// </summary>
		[Category("Files Folders Filetypes")]
		[Description("File Video")]
		FilesFoldersFiletypes_FileVideo,
		/// <summary>
		/// The Folder run starts at 52 and keeps the plain member first, followed by its suffixed
		/// variants in alphabetical order.
		/// </summary>
		[Category("Files Folders Filetypes")]
		[Description("Folder")]
		FilesFoldersFiletypes_Folder,
		[Category("Files Folders Filetypes")]
		[Description("Folder Add")]
		FilesFoldersFiletypes_FolderAdd,
		[Category("Files Folders Filetypes")]
		[Description("Folder Check")]
		FilesFoldersFiletypes_FolderCheck,
		[Category("Files Folders Filetypes")]
		[Description("Folder Edit")]
		FilesFoldersFiletypes_FolderEdit,
		[Category("Files Folders Filetypes")]
		[Description("Folder Extract")]
		FilesFoldersFiletypes_FolderExtract,
		[Category("Files Folders Filetypes")]
		[Description("Folder Insert")]
		FilesFoldersFiletypes_FolderInsert,
		[Category("Files Folders Filetypes")]
		[Description("Folder Lock")]
		FilesFoldersFiletypes_FolderLock,
		[Category("Files Folders Filetypes")]
		[Description("Folder Remote")]
		FilesFoldersFiletypes_FolderRemote,
		[Category("Files Folders Filetypes")]
		[Description("Folder Remove")]
		FilesFoldersFiletypes_FolderRemove,
		[Category("Files Folders Filetypes")]
		[Description("Folder Smaller")]
		FilesFoldersFiletypes_FolderSmaller,
		[Category("Files Folders Filetypes")]
		[Description("Folder Smallest")]
		FilesFoldersFiletypes_FolderSmallest,
		[Category("Files Folders Filetypes")]
		[Description("Folder Xmark")]
		FilesFoldersFiletypes_FolderXmark,
		[Category("Files Folders Filetypes")]
		[Description("Graphic")]
		FilesFoldersFiletypes_Graphic,
		[Category("Files Folders Filetypes")]
		[Description("Import")]
		FilesFoldersFiletypes_Import,
		[Category("Files Folders Filetypes")]
		[Description("Material")]
		FilesFoldersFiletypes_Material,
		[Category("Files Folders Filetypes")]
		[Description("Music")]
		FilesFoldersFiletypes_Music,
		[Category("Files Folders Filetypes")]
		[Description("Open")]
		FilesFoldersFiletypes_Open,
		[Category("Files Folders Filetypes")]
		[Description("Package Add To")]
		FilesFoldersFiletypes_PackageAddTo,
		[Category("Files Folders Filetypes")]
		[Description("Package Extract")]
		FilesFoldersFiletypes_PackageExtract,
		[Category("Files Folders Filetypes")]
		[Description("Photo")]
		FilesFoldersFiletypes_Photo,
		[Category("Files Folders Filetypes")]
		[Description("Save")]
		FilesFoldersFiletypes_Save,
		[Category("Files Folders Filetypes")]
		[Description("Save As")]
		FilesFoldersFiletypes_SaveAs,
		[Category("Files Folders Filetypes")]
		[Description("Save Template")]
		FilesFoldersFiletypes_SaveTemplate,
		[Category("Files Folders Filetypes")]
		[Description("Screencast")]
		FilesFoldersFiletypes_Screencast,
		[Category("Files Folders Filetypes")]
		[Description("Template")]
		FilesFoldersFiletypes_Template,
		[Category("Files Folders Filetypes")]
		[Description("Trash")]
		FilesFoldersFiletypes_Trash,
		[Category("Files Folders Filetypes")]
		[Description("Trash Smaller")]
		FilesFoldersFiletypes_TrashSmaller,
		[Category("Files Folders Filetypes")]
		[Description("Video Normal")]
		FilesFoldersFiletypes_VideoNormal,
		[Category("Files Folders Filetypes")]
		[Description("Video Smaller")]
		FilesFoldersFiletypes_VideoSmaller,
		/// <summary>
		/// The Interface block covers 62 members, from Interface_Add at 81 through
		/// Interface_ZoomOut at 142.
		/// </summary>
		[Category("Interface")]
		[Description("Add")]
		Interface_Add,
		[Category("Interface")]
		[Description("Arrow Triangle Down")]
		Interface_ArrowTriangleDown,
		[Category("Interface")]
		[Description("Arrow Triangle Left")]
		Interface_ArrowTriangleLeft,
		[Category("Interface")]
		[Description("Arrow Triangle Right")]
		Interface_ArrowTriangleRight,
		[Category("Interface")]
		[Description("Arrow Triangle Up")]
		Interface_ArrowTriangleUp,
		[Category("Interface")]
		[Description("Aspect Ratio Locked")]
		Interface_AspectRatioLocked,
		[Category("Interface")]
		[Description("Aspect Ratio Unlocked")]
		Interface_AspectRatioUnlocked,
		[Category("Interface")]
		[Description("Attach")]
		Interface_Attach,
		[Category("Interface")]
		[Description("Calendar")]
		Interface_Calendar,
		[Category("Interface")]
		[Description("Calendar Today")]
		Interface_CalendarToday,
		[Category("Interface")]
		[Description("Clock")]
		Interface_Clock,
		/// <summary>
		/// Size and hover states, such as Big, Normal, Small and Small Hover here, each get their
		/// own member. Code that switches an icon on hover or size has to map between these names
		/// itself.
		/// </summary>
		[Category("Interface")]
		[Description("Close Big")]
		Interface_CloseBig,
		[Category("Interface")]
		[Description("Close Normal")]
		Interface_CloseNormal,
		[Category("Interface")]
		[Description("Close Small")]
		Interface_CloseSmall,
		[Category("Interface")]
		[Description("Close Small Hover")]
		Interface_CloseSmallHover,
		[Category("Interface")]
		[Description("Delete")]
		Interface_Delete,
		[Category("Interface")]
		[Description("Delete Small")]
		Interface_DeleteSmall,
		[Category("Interface")]
		[Description("Docking Attach")]
		Interface_DockingAttach,
		[Category("Interface")]
		[Description("Docking Detach")]
		Interface_DockingDetach,
		[Category("Interface")]
		[Description("Effects")]
		Interface_Effects,
		/// <summary>
		/// Numeric suffixes stay attached to the word in the label ("Exit01"), whereas boundaries
		/// between capitalised words become spaces.
		/// </summary>
		[Category("Interface")]
		[Description("Exit01")]
		Interface_Exit01,
		[Category("Interface")]
		[Description("Exit02")]
		Interface_Exit02,
		[Category("Interface")]
		[Description("Footprint")]
		Interface_Footprint,
		[Category("Interface")]
		[Description("Group")]
		Interface_Group,
		[Category("Interface")]
		[Description("Layers")]
		Interface_Layers,
		[Category("Interface")]
		[Description("Link Chained")]
		Interface_LinkChained,
		[Category("Interface")]
		[Description("Link Unchained")]
		Interface_LinkUnchained,
		[Category("Interface")]
		[Description("Mvcp Server")]
		Interface_MvcpServer,
		[Category("Interface")]
		[Description("Next")]
		Interface_Next,
		[Category("Interface")]
		[Description("Overflowbutton Down")]
		Interface_OverflowbuttonDown,
		[Category("Interface")]
		[Description("Overflowbutton Left")]
		Interface_OverflowbuttonLeft,
		[Category("Interface")]
		[Description("Overflowbutton Right")]
		Interface_OverflowbuttonRight,
		[Category("Interface")]
		[Description("Overflowbutton Up")]
		Interface_OverflowbuttonUp,
		[Category("Interface")]
		[Description("Padlock Locked")]
		Interface_PadlockLocked,
		[Category("Interface")]
		[Description("Padlock Unlocked")]
		Interface_PadlockUnlocked,
		[Category("Interface")]
		[Description("Pin Attached")]
		Interface_PinAttached,
		[Category("Interface")]
		[Description("Pin Detached")]
		Interface_PinDetached,
		[Category("Interface")]
		[Description("Power On Off")]
		Interface_PowerOnOff,
		[Category("Interface")]
		[Description("Power Restart")]
		Interface_PowerRestart,
		[Category("Interface")]
		[Description("Power Standby")]
		Interface_PowerStandby,
		[Category("Interface")]
		[Description("Previous")]
		Interface_Previous,
		[Category("Interface")]
		[Description("Redo")]
		Interface_Redo,
		[Category("Interface")]
		[Description("Refresh")]
		Interface_Refresh,
		[Category("Interface")]
		[Description("Remove")]
		Interface_Remove,
		[Category("Interface")]
		[Description("Reset")]
		Interface_Reset,
		[Category("Interface")]
		[Description("Search")]
		Interface_Search,
		[Category("Interface")]
		[Description("Selected Check Mark")]
		Interface_SelectedCheckMark,
		[Category("Interface")]
		[Description("Settings")]
		Interface_Settings,
		[Category("Interface")]
		[Description("Settings Small")]
		Interface_SettingsSmall,
		[Category("Interface")]
		[Description("Tag Add")]
		Interface_TagAdd,
		[Category("Interface")]
		[Description("Tag Remove")]
		Interface_TagRemove,
		[Category("Interface")]
		[Description("Undo")]
		Interface_Undo,
		[Category("Interface")]
		[Description("User Female")]
		Interface_UserFemale,
		[Category("Interface")]
		[Description("User Group")]
		Interface_UserGroup,
		[Category("Interface")]
		[Description("User Male")]
		Interface_UserMale,
		[Category("Interface")]
		[Description("Video Handler")]
		Interface_VideoHandler,
		[Category("Interface")]
		[Description("Visibility Off")]
		Interface_VisibilityOff,
		[Category("Interface")]
		[Description("Visibility On")]
		Interface_VisibilityOn,
		[Category("Interface")]
		[Description("Viz Handler")]
		Interface_VizHandler,
		[Category("Interface")]
		[Description("Watch Tower")]
		Interface_WatchTower,
		[Category("Interface")]
		[Description("Zoom In")]
		Interface_ZoomIn,
		[Category("Interface")]
		[Description("Zoom Out")]
		Interface_ZoomOut,
		/// <summary>
		/// The Multimedia block covers 46 members, from Multimedia_Arm at 143 through
		/// Multimedia_VizTakeOut at 188.
		/// </summary>
		[Category("Multimedia")]
		[Description("Arm")]
		Multimedia_Arm,
		[Category("Multimedia")]
		[Description("Aspect Ratio")]
		Multimedia_AspectRatio,
		[Category("Multimedia")]
		[Description("Audio High")]
		Multimedia_AudioHigh,
		[Category("Multimedia")]
		[Description("Audio Low")]
		Multimedia_AudioLow,
		[Category("Multimedia")]
		[Description("Audio Medium")]
		Multimedia_AudioMedium,
		[Category("Multimedia")]
		[Description("Audio Off")]
		Multimedia_AudioOff,
		[Category("Multimedia")]
		[Description("Camera Photo")]
		Multimedia_CameraPhoto,
		[Category("Multimedia")]
		[Description("Camera Video")]
		Multimedia_CameraVideo,
		[Category("Multimedia")]
		[Description("Loop")]
		Multimedia_Loop,
		[Category("Multimedia")]
		[Description("Marker Add")]
		Multimedia_MarkerAdd,
		[Category("Multimedia")]
		[Description("Marker Next")]
		Multimedia_MarkerNext,
		[Category("Multimedia")]
		[Description("Marker Previous")]
		Multimedia_MarkerPrevious,
		[Category("Multimedia")]
		[Description("Media Eject")]
		Multimedia_MediaEject,
		[Category("Multimedia")]
		[Description("Media Fast Forward")]
		Multimedia_MediaFastForward,
		[Category("Multimedia")]
		[Description("Media Frame Left")]
		Multimedia_MediaFrameLeft,
		[Category("Multimedia")]
		[Description("Media Frame Right")]
		Multimedia_MediaFrameRight,
		[Category("Multimedia")]
		[Description("Media Pause")]
		Multimedia_MediaPause,
		[Category("Multimedia")]
		[Description("Media Play")]
		Multimedia_MediaPlay,
		[Category("Multimedia")]
		[Description("Media Rewind")]
		Multimedia_MediaRewind,
		[Category("Multimedia")]
		[Description("Media Skip Backwards")]
		Multimedia_MediaSkipBackwards,
		[Category("Multimedia")]
		[Description("Media Skip To Next")]
		Multimedia_MediaSkipToNext,
		[Category("Multimedia")]
		[Description("Media Stop")]
		Multimedia_MediaStop,
		[Category("Multimedia")]
		[Description("Microphone")]
		Multimedia_Microphone,
		[Category("Multimedia")]
		[Description("Poster Frame")]
		Multimedia_PosterFrame,
		[Category("Multimedia")]
		[Description("Preview")]
		Multimedia_Preview,
		[Category("Multimedia")]
		[Description("Stop Point Add")]
		Multimedia_StopPointAdd,
		[Category("Multimedia")]
		[Description("Stop Point Jumpto")]
		Multimedia_StopPointJumpto,
		[Category("Multimedia")]
		[Description("Stop Point Playto")]
		Multimedia_StopPointPlayto,
		[Category("Multimedia")]
		[Description("Subtitles")]
		Multimedia_Subtitles,
		/// <summary>
		/// The Timeline members form one alphabetical run from 172 to 180, so adding another
		/// Timeline entry in sorted position shifts every later value up by one.
		/// </summary>
		[Category("Multimedia")]
		[Description("Timeline Back To Back")]
		Multimedia_TimelineBackToBack,
		[Category("Multimedia")]
		[Description("Timeline Clear In Out")]
		Multimedia_TimelineClearInOut,
		[Category("Multimedia")]
		[Description("Timeline Create New Segment")]
		Multimedia_TimelineCreateNewSegment,
		[Category("Multimedia")]
		[Description("Timeline Current Time To In")]
		Multimedia_TimelineCurrentTimeToIn,
		[Category("Multimedia")]
		[Description("Timeline Current Time To Out")]
		Multimedia_TimelineCurrentTimeToOut,
		[Category("Multimedia")]
		[Description("Timeline Mark In")]
		Multimedia_TimelineMarkIn,
		[Category("Multimedia")]
		[Description("Timeline Mark Out")]
		Multimedia_TimelineMarkOut,
		[Category("Multimedia")]
		[Description("Timeline Mark Single Frame")]
		Multimedia_TimelineMarkSingleFrame,
		[Category("Multimedia")]
		[Description("Timeline Play In Out")]
		Multimedia_TimelinePlayInOut,
		[Category("Multimedia")]
		[Description("Viz Cleanup")]
		Multimedia_VizCleanup,
		[Category("Multimedia")]
		[Description("Viz Continue")]
		Multimedia_VizContinue,
		[Category("Multimedia")]
		[Description("Viz Cue")]
		Multimedia_VizCue,
		[Category("Multimedia")]
		[Description("Viz Cue Append")]
		Multimedia_VizCueAppend,
		[Category("Multimedia")]
		[Description("Viz Initialize")]
		Multimedia_VizInitialize,
		[Category("Multimedia")]
		[Description("Viz Pause")]
		Multimedia_VizPause,
		[Category("Multimedia")]
		[Description("Viz Take In")]
		Multimedia_VizTakeIn,
		[Category("Multimedia")]
		[Description("Viz Take Out")]
		Multimedia_VizTakeOut,
		/// <summary>
		/// The Status And Notifications block covers 18 members, from
		/// StatusAndNotifications_Checkmark at 189 through StatusAndNotifications_YesSmall at 206.
		/// </summary>
		[Category("Status And Notifications")]
		[Description("Checkmark")]
		StatusAndNotifications_Checkmark,
		[Category("Status And Notifications")]
		[Description("Error")]
		StatusAndNotifications_Error,
		[Category("Status And Notifications")]
		[Description("Hourglass01")]
		StatusAndNotifications_Hourglass01,
		[Category("Status And Notifications")]
		[Description("Hourglass02")]
		StatusAndNotifications_Hourglass02,
		[Category("Status And Notifications")]
		[Description("Hourglass03")]
		StatusAndNotifications_Hourglass03,
		[Category("Status And Notifications")]
		[Description("Info")]
		StatusAndNotifications_Info,
		[Category("Status And Notifications")]
		[Description("Live")]
		StatusAndNotifications_Live,
		[Category("Status And Notifications")]
		[Description("No")]
		StatusAndNotifications_No,
		[Category("Status And Notifications")]
		[Description("No Small")]
		StatusAndNotifications_NoSmall,
		[Category("Status And Notifications")]
		[Description("Notification Bell")]
		StatusAndNotifications_NotificationBell,
		[Category("Status And Notifications")]
		[Description("Notification Horn")]
		StatusAndNotifications_NotificationHorn,
		/// <summary>
		/// The all-capital OK keeps its casing in the label and is not split into separate letters.
		/// The same holds for Transfers_MediaDownloadOK.
		/// </summary>
		[Category("Status And Notifications")]
		[Description("OK")]
		StatusAndNotifications_OK,
		[Category("Status And Notifications")]
		[Description("Progress Ring")]
		StatusAndNotifications_ProgressRing,
		[Category("Status And Notifications")]
		[Description("Question")]
		StatusAndNotifications_Question,
		[Category("Status And Notifications")]
		[Description("Record")]
		StatusAndNotifications_Record,
		[Category("Status And Notifications")]
		[Description("Warning")]
		StatusAndNotifications_Warning,
		[Category("Status And Notifications")]
		[Description("Yes")]
		StatusAndNotifications_Yes,
		[Category("Status And Notifications")]
		[Description("Yes Small")]
		StatusAndNotifications_YesSmall,
		/// <summary>
		/// The Transfers block sorts last among the categories and holds the final two values, 207
		/// and 208. A member appended after Transfers_MediaDownloadStart takes 209 and leaves every
		/// existing number unchanged, while one inserted in sorted order elsewhere shifts all later
		/// values.
		/// </summary>
		[Category("Transfers")]
		[Description("Media Download OK")]
		Transfers_MediaDownloadOK,
		/// <summary>
		/// This is the highest value, 208. A hand-written range check such as 0 to 208 goes stale
		/// as soon as a member is added, whereas Enum.IsDefined reads the current members at
		/// runtime.
		/// </summary>
		[Category("Transfers")]
		[Description("Media Download Start")]
		Transfers_MediaDownloadStart
	}
}
