/*
 * Mirrors the "/state/playout_slots_notifications" tree as profiles that each contain channel
 * slots, and turns user actions into scheduled playout slot actions through ProfileMseLogic. Each
 * action method passes an action name, element path, profile, channel and command in that order,
 * with empty strings for the parts an action does not use. Load, called directly or by the
 * MseConnection constructor, must run before any action method, because until then logic is null
 * and every action call fails.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.PlayoutSlots
{
    public class PlayoutSlots : NotifyPropertyChangedBase
    {
        private ProfileMseLogic logic;
        private readonly ObservableCollection<ProfilePlayoutSlot> profiles = new ObservableCollection<ProfilePlayoutSlot>();

        public PlayoutSlots(MseConnection mse)
        {
            // Binds and creates the action logic at once, so the instance is ready for actions.
            Load(mse);
        }

        /// <summary>
        /// Leaves logic unset; Load must be called before any action method.
        /// </summary>
        public PlayoutSlots()
        {
        }

        [BindChildren]
        public ObservableCollection<ProfilePlayoutSlot> Profiles
        {
            get { return profiles; }
        }

        public void ArmElement(String elementPath, String channelName, String profileName, bool useArmCopy)
        {
            // useArmCopy picks between the "arm_copy" and "arm" actions; everything else is the
            // same.
            logic.SchedulePlayoutSlotsAction(useArmCopy ? "arm_copy" : "arm", elementPath, profileName, channelName, String.Empty);
        }

        public void UnArmChannel(String channelName, String profileName)
        {
            logic.SchedulePlayoutSlotsAction("clear", String.Empty, profileName, channelName, String.Empty);
        }

        public void FireChannel(String channelName, String profileName, String command, bool shouldAutoClear)
        {
            logic.SchedulePlayoutSlotsAction("fire", String.Empty, profileName, channelName, command);

            // The clear is scheduled right after the fire, so the two actions go out in that
            // order.
            if (shouldAutoClear)
                UnArmChannel(channelName, profileName);
        }

        public void FireAll(String profileName, String command, bool shouldAutoClear)
        {
            logic.SchedulePlayoutSlotsAction("fire_all", String.Empty, profileName, String.Empty, command);

            // Auto-clear schedules "clear_all" for the whole profile after "fire_all".
            if (shouldAutoClear)
                ClearAll(profileName);
        }

        public void ClearAll(String profileName)
        {
            logic.SchedulePlayoutSlotsAction("clear_all", String.Empty, profileName, String.Empty, String.Empty);
        }

        public void ClearElement(String profileName, String elementPath)
        {
            // Uses the mirrored local state, so only channels that binding has already reported as
            // armed are found.
            var profileSlot = FindProfileSlot(profileName);
            
            // An unknown profile name schedules nothing.
            if (profileSlot == null)
                return;

            // Every channel whose armed element matches gets its own "clear"; if none match,
            // nothing is scheduled.
            foreach (var channel in profileSlot.Channels)
                if (channel.ElementPath == elementPath)
                    logic.SchedulePlayoutSlotsAction("clear", String.Empty, profileSlot.Name, channel.Name, String.Empty);
        }

        public void InitializeAll(String profileName)
        {
            logic.SchedulePlayoutSlotsAction("initialize_all", String.Empty, profileName, String.Empty, String.Empty);
        }

        public void Load(MseConnection mse)
        {
            // Binding comes before creating the logic; a second Load rebinds and replaces the
            // logic object.
            mse.Load(this, "/state/playout_slots_notifications", false);
            logic = new ProfileMseLogic(mse);
        }

        private ProfilePlayoutSlot FindProfileSlot(String profileName)
        {
            // FirstOrDefault returns the first matching profile when names repeat, and null when
            // none match.
            return (Profiles == null ? null : Profiles.FirstOrDefault(p => p.Name == profileName));
        }
    }

    /// <summary>
    /// One profile's group of channel slots, with Name from BindName and its channels as bound
    /// children.
    /// </summary>
    public class ProfilePlayoutSlot : NotifyPropertyChangedBase
    {
        private readonly ObservableCollection<ChannelPlayoutSlot> channels = new ObservableCollection<ChannelPlayoutSlot>();
        private string name;

        [BindName]
        public string Name
        {
            get { return name; }
            set { Set(ref name, value, Member(() => Name)); }
        }

        [BindChildren]
        public ObservableCollection<ChannelPlayoutSlot> Channels
        {
            get { return channels; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
