/*
 * Collects typed characters into a string that empties itself once no character has arrived for
 * MaximumLifetime seconds. The expiry is lazy: it is checked only when a character is added or
 * when the content is read, so idle time before a read still clears it.
 */
using System;
using System.Text;

namespace Selroto.Utilities.General
{
    public class TimedBuffer
    {
        private StringBuilder stringBuffer;
        private DateTime lastChange;
        private TimeSpan maxLifetime;

        public TimedBuffer()
        {
            stringBuffer = new StringBuilder();
            // The default lifetime is 5 seconds. For example, characters added at 0 s and 3 s,
            // then read at 9 s, are gone because 6 s have passed since the last change.
            MaximumLifetime = 5;
        }

        public bool HasContent
        {
            // This goes through CurrentBuffer, so checking for content can itself clear expired
            // text.
            get { return CurrentBuffer.Length > 0; }
        }
        
        public string CurrentBuffer
        {
            get
            {
                PossiblyResetBuffer();
                return stringBuffer.ToString();
            }
        }

        public int MaximumLifetime
        {
            get { return (int)maxLifetime.TotalSeconds; }
            // The value is in whole seconds, and the getter truncates any fraction.
            set { maxLifetime = new TimeSpan(0, 0, value); }
        }

        public void ResetBuffer()
        {
            stringBuffer = new StringBuilder();
            lastChange = DateTime.Now;
        }

        public void AddCharacter(char input)
        {
            // Expired text is cleared first, so a late character starts a fresh string instead of
            // joining old ones.
            PossiblyResetBuffer();
            stringBuffer.Append(input);
            lastChange = DateTime.Now;
        }

        public override string ToString()
        {
            return CurrentBuffer;
        }

        private void PossiblyResetBuffer()
        {
            // An empty buffer is never reset, so the unset lastChange before the first character
            // does no harm.
            if (stringBuffer.Length > 0 && DateTime.Now - lastChange > maxLifetime)
            {
                ResetBuffer();
            }
        }
    }
}
