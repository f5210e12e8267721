/*
 * Holds one flag per optional server feature that the MSE reports under "/system/capabilities".
 * The constructor hands the new object to the connection model's LoadData for that path. Each
 * property's BindExists attribute names the sub-path it is bound to, and the internal setters
 * leave writing to this assembly's binding code, not to outside callers. Every setter goes through
 * the base class's Set helper, as does IsComplete, which has a public setter as the ICompletable
 * member and is bound to no path.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.MseClient
{
    public class MseCapabilities : NotifyPropertyChangedBase, ICompletable
    {
        private bool availableAndLoadedStatus;

        private bool forkedExecution;

        private bool compositeLoop;

        private bool videoChannelResolve;

        private bool loadBasedInitialize;

        private bool timeTrigger;

        private bool defaultTemplates;

        private bool clearRead;

        private bool videoImageTransitions;

        private bool isComplete;

        /// <summary>
        /// Loading starts here, with logInexistent set to true. Until the load writes a flag, it
        /// reads false, the default of a bool field.
        /// </summary>
        public MseCapabilities(MseConnectionModel mseConnectionModel)
        {
            mseConnectionModel.LoadData(this, "/system/capabilities", true);
        }

        [BindExists(SubPath = "available_and_loaded_status")]
        public bool AvailableAndLoadedStatus
        {
            get
            {
                return availableAndLoadedStatus;
            }

            internal set
            {
                Set(ref availableAndLoadedStatus, value);
            }
        }

        [BindExists(SubPath = "forked_execution")]
        public bool ForkedExecution
        {
            get
            {
                return forkedExecution;
            }

            internal set
            {
                Set(ref forkedExecution, value);
            }
        }

        [BindExists(SubPath = "composite_loop")]
        public bool CompositeLoop
        {
            get
            {
                return compositeLoop;
            }

            internal set
            {
                Set(ref compositeLoop, value);
            }
        }

        [BindExists(SubPath = "video_channel_resolve")]
        public bool VideoChannelResolve
        {
            get
            {
                return videoChannelResolve;
            }

            internal set
            {
                Set(ref videoChannelResolve, value);
            }
        }

        [BindExists(SubPath = "load_based_initialize")]
        public bool LoadBasedInitialize
        {
            get
            {
                return loadBasedInitialize;
            }

            internal set
            {
                Set(ref loadBasedInitialize, value);
            }
        }

        /// <summary>
        /// The sub-path strings are used exactly as written: "timetrigger" has no underscore and
        /// "default-templates" uses a hyphen, unlike the other sub-paths.
        /// </summary>
        [BindExists(SubPath = "timetrigger")]
        public bool TimeTrigger
        {
            get
            {
                return timeTrigger;
            }

            internal set
            {
                Set(ref timeTrigger, value);
            }
        }

        /// <summary>
        /// The value in the binding attribute is a server path segment and is matched character for
        /// character, so it cannot be renamed to fit the property.
        /// </summary>
        [BindExists(SubPath = "default-templates")]
        public bool DefaultTemplates
        {
            get
            {
                return defaultTemplates;
            }

            internal set
            {
                Set(ref defaultTemplates, value);
            }
        }

        [BindExists(SubPath = "clear_read")]
        public bool ClearRead
        {
            get
            {
                return clearRead;
            }

            internal set
            {
                Set(ref clearRead, value);
            }
        }

        [BindExists(SubPath = "video_image_transitions")]
        public bool VideoImageTransitions
        {
            get
            {
                return videoImageTransitions;
            }

            internal set
            {
                Set(ref videoImageTransitions, value);
            }
        }

        /// <summary>
        /// Unlike the feature flags, this is publicly settable and has no binding attribute, so the
        /// load never fills it through a sub-path.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return isComplete;
            }

            set
            {
                Set(ref isComplete, value);
            }
        }
    }
}
