/*
 * Holds the state of one carousel as strings read from bound XML: most properties take a named
 * value through Bind, while Current takes the text found under the "current" sub path. Every field
 * starts as an empty string, so readers see "" rather than null until binding fills it, and every
 * setter goes through the base Set helper with a lambda naming the property, which keeps change
 * notifications tied to the right property name.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.Model
{
    public class CarouselStateModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Empty rather than null, like the other fields, so callers can use string methods before
        /// the first bind.
        /// </summary>
        private string name = string.Empty;
        [Bind("name")]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // Set compares, stores and raises the change notification; assigning the field
                // directly would skip the notification.
                this.Set(ref this.name, value, () => this.Name);
            }
        }

        private string user = string.Empty;
        [Bind("user")]
        public string User
        {
            get
            {
                return this.user;
            }

            set
            {
                this.Set(ref this.user, value, () => this.User);
            }
        }

        private string machine = string.Empty;
        [Bind("machine")]
        public string Machine
        {
            get
            {
                return this.machine;
            }

            set
            {
                this.Set(ref this.machine, value, () => this.Machine);
            }
        }

        private string changeuser = string.Empty;
        /// <summary>
        /// The bound name "change_user" differs from the property name, so renaming the property
        /// leaves binding unaffected while changing the string breaks it.
        /// </summary>
        [Bind("change_user")]
        public string ChangeUser
        {
            get
            {
                return this.changeuser;
            }

            set
            {
                this.Set(ref this.changeuser, value, () => this.ChangeUser);
            }
        }

        private string changemachine = string.Empty;
        [Bind("change_machine")]
        public string ChangeMachine
        {
            get
            {
                return this.changemachine;
            }

            set
            {
                this.Set(ref this.changemachine, value, () => this.ChangeMachine);
            }
        }

        /// <summary>
        /// Kept as the raw bound string; no time parsing is done here, so consumers must parse it
        /// themselves.
        /// </summary>
        private string started = string.Empty;
        [Bind("started")]
        public string Started
        {
            get
            {
                return this.started;
            }

            set
            {
                this.Set(ref this.started, value, () => this.Started);
            }
        }

        private string description = string.Empty;
        [Bind("description")]
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.Set(ref this.description, value, () => this.Description);
            }
        }

        private string current = string.Empty;
        /// <summary>
        /// Unlike the other properties, this reads the text at the "current" sub path instead of a
        /// named value.
        /// </summary>
        [BindText(SubPath = "current")]
        public string Current
        {
            get
            {
                return this.current;
            }

            set
            {
                this.Set(ref this.current, value, () => this.Current);
            }
        }

        private string playlistPath = string.Empty;
        /// <summary>
        /// Bound as "playlist" although the property is called PlaylistPath.
        /// </summary>
        [Bind("playlist")]
        public string PlaylistPath
        {
            get
            {
                return this.playlistPath;
            }

            set
            {
                this.Set(ref this.playlistPath, value, () => this.PlaylistPath);
            }
        }
    }
}
