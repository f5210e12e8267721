/*
 * Expands {key} placeholders in a URL template: it first scans the template for key names, then
 * replaces each one with the URL-escaped value from a lookup delegate.
 */
using System;
using System.Collections.Generic;

namespace Selroto.OrderMgt.Interop.Wpf
{
    public class TemplateUriReplacer
    {
        public static String Replace(String template, GetValueForKey lookup)
        {
            bool isInsideKey = false;
            String key = String.Empty;
            var keys = new List<String>();

            foreach (char c in template)
            {
                switch (c)
                {
                case '{':
                    // A second '{' before the closing '}' keeps adding to the same key, so "{a{b}"
                    // yields the key "ab"; a stray '}' is ignored.
                    isInsideKey = true;
                    break;

                case '}':
                    if (isInsideKey)
                    {
                        if (key != String.Empty)
                        {
                            keys.Add(key);
                        }
                        key = String.Empty;
                    }
                    isInsideKey = false;
                    break;

                default:
                    if (isInsideKey)
                    {
                        key += c;
                    }
                    break;
                }
            }

            // A duplicate key is looked up again, but the first Replace has already removed every
            // occurrence; a null lookup result becomes empty.
            foreach(String k in keys)
            {
                String val = lookup(k) ?? String.Empty;
                template = template.Replace("{" + k + "}", Uri.EscapeDataString(val));
            }

            return template;
        }

        public delegate String GetValueForKey(String key);
    }
}
