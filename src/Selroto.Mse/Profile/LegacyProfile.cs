/*
 * Converts legacy profiles, whose Handlers map keys either to four reserved role names or to
 * channel aliases, into profiles built from channels. UpgradeAll waits until the Profiles
 * collection reports IsComplete. It then adds an upgraded copy for each legacy profile that has no
 * existing converted copy and records the copy's name on the legacy profile, which stays in place.
 * Upgrade turns each alias entry into a channel with one output, and each role entry into the name
 * of the channel that uses the same handler.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Selroto.Collections;
using Selroto.Mse.Handler;
using Selroto.Mse.Profile.Model;

namespace Selroto.Mse.Profile
{
    public static class LegacyProfile
    {
        public static void UpgradeAll(Profiles profiles)
        {
            // If loading has not finished, the work is deferred to the IsComplete change handler,
            // so this may be called early.
            if (!profiles.IsComplete)
            {
                profiles.PropertyChanged += ProfilesPropertyChanged;
                return;
            }
            DoUpgradeAll(profiles);
        }

        public static void Upgrade(Profile profile)
        {
            ProfileModel profileModel = profile.Model;
            foreach (var aliasAndMapping in profileModel.Handlers)
            {
                switch (aliasAndMapping.Key)
                {
                    // Role keys become no channel; the role is set to the alias sharing the same
                    // handler, or empty when there is none.
                    case "video_program":
                        profileModel.VideoProgram = GetAlias(aliasAndMapping.Value, profileModel);
                        break;
                    case "video_preview":
                        profileModel.VideoPreview = GetAlias(aliasAndMapping.Value, profileModel);
                        break;
                    case "viz_program":
                        profileModel.VizProgram = GetAlias(aliasAndMapping.Value, profileModel);
                        break;
                    case "viz_preview":
                        profileModel.VizPreview = GetAlias(aliasAndMapping.Value, profileModel);
                        break;
                    default:
                        // Any other key becomes a channel named after the key with one output for
                        // the resolved handler; an entry whose handler does not resolve yields no
                        // channel.
                        HandlerBase resolvedHandler = profile.ResolveHandler(aliasAndMapping.Value.HandlerName);
                        if (resolvedHandler != null)
                        {
                            ChannelModel channel =  new ChannelModel { Name = aliasAndMapping.Key };
                            AddHandlerToChannel(resolvedHandler, channel);
                            profileModel.ExecutionGroups.Add(channel);
                        }
                        break;
                }
            }
            // Cleared after the loop so DoUpgradeAll no longer treats this profile as legacy.
            profileModel.IsLegacyProfile = false;
        }

        private static void AddHandlerToChannel(HandlerBase resolvedHandler, ChannelModel channel)
        {
            OutputModel createOutputEnvironment = new OutputModel();
            string key = resolvedHandler.Type;
            string keyValue =  resolvedHandler.Name;
            createOutputEnvironment.Context.Add(key, keyValue);
            channel.Outputs.Add(createOutputEnvironment);
        }

        private static void ProfilesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Profiles profiles = sender as Profiles;
            // Other properties are ignored, and the upgrade runs only once the collection reports
            // complete.
            if (e.PropertyName != "IsComplete" || profiles == null || !profiles.IsComplete)
            {
                return;
            }
            DoUpgradeAll(profiles);
        }

        private static void DoUpgradeAll(Profiles profiles)
        {
            // A snapshot is walked because CopyAndUpgrade adds profiles while the loop runs.
            foreach (Profile profile in new List<Profile>(profiles.ProfilesList))
            {
                if (profile.IsLegacyProfile)
                {
                    CopyAndUpgrade(profiles, profile);
                }
            }
        }

        private static readonly string[] reservedKeys = new[] { "video_program", "video_preview", "viz_program", "viz_preview" };

        private static void CopyAndUpgrade(Profiles profiles, Profile profile)
        {
            ProfileModel legacyProfile = profile.Model;

            // A legacy profile whose recorded copy still exists is skipped, so repeated runs add
            // no duplicates; if that copy was removed, a new one is made.
            if (!string.IsNullOrEmpty(legacyProfile.ConvertedProfile))
            {
                if (profiles.Find(legacyProfile.ConvertedProfile, false) != null)
                {
                    return;
                }
            }

            // E.g. legacy "News" yields "News (Upgraded)"; the name is recorded on the legacy
            // model before the copy is upgraded.
            string newProfileName = legacyProfile.Name + " (Upgraded)";
            Profile newProfile = new Profile(new ProfileModel(legacyProfile, newProfileName), profile.Handlers);
            profiles.Add(newProfile);
            legacyProfile.ConvertedProfile = newProfileName;
            Upgrade(newProfile);
        }

        /// <summary>
        /// Returns the first non-reserved key in enumeration order that maps to the same handler
        /// name; e.g. with viz_program and Studio both on H1 the result is "Studio". Empty when no
        /// alias shares the handler.
        /// </summary>
        private static string GetAlias(ProfileHandlerModel handler, ProfileModel profile)
        {
            string handlerName = handler.HandlerName;
            foreach (var aliasAndMapping in profile.Handlers)
            {
                if (aliasAndMapping.Value.HandlerName == handlerName && !reservedKeys.Contains(aliasAndMapping.Key))
                {
                    return aliasAndMapping.Key;
                }
            }
            return string.Empty;
        }
   }
}
