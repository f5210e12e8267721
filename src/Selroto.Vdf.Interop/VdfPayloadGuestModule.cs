/*
 * Wraps one payload for COM clients, covering XML load and save, field lookup, and refreshing the
 * fields linked to data feeds. The synchronous refresh updates this wrapper's payload and reports
 * failures through the callback. The asynchronous path hands a clone to
 * VdfPayloadRefresherGuestModule. That refresher updates the clone on a worker task through
 * UpdateAllLinkedFields, then reports through CallOnErrorForAllFailures. Most members log
 * exceptions to Trace and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Networking;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [Guid("BA7AD2EB-C321-47CB-BEC4-4D394E6EFD24")]
    public class VdfPayloadGuestModule : IVdfPayload
    {
        /// <summary>
        /// A null payload throws ArgumentNullException, and GetField relies on this when the
        /// indexer yields null.
        /// </summary>
        public VdfPayloadGuestModule(Payload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload", "Payload must not be null.");
            }

            this.payload = payload;
        }

        public void Load(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    throw new ArgumentNullException("xml", "No XML string given to load a VDF payload from.");
                }

                // The current model is kept and bound to the newly read payload, so loading XML
                // changes the payload's data but not its model. If reading throws, the old payload
                // stays in place.
                var model = payload.Model;
                payload = VdfSerializer.ReadPayload(XmlReader.Create(new StringReader(xml)));
                payload.Bind(model);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string Save()
        {
            try
            {
                var builder = new StringBuilder();
                // The XML declaration is left out of the returned string.
                var writerSettings = new XmlWriterSettings {OmitXmlDeclaration = true};

                using (XmlWriter payloadWriter = XmlWriter.Create(builder, writerSettings))
                {
                    VdfSerializer.WritePayload(payload, payloadWriter);
                }

                return builder.ToString();
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string GetFieldNames()
        {
            try
            {
                // The field map keys are joined with single spaces. For the keys title and date,
                // the result is "title date".
                var fieldMap = payload.CreateFieldMap(false);
                return string.Join(" ", fieldMap.Keys);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public IVdfField GetField(string path)
        {
            try
            {
                // The indexer's result is wrapped as it is. A null result makes the wrapper
                // constructor throw ArgumentNullException, which is logged and rethrown.
                return new VdfFieldGuestModule(payload[path]);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Runs on the calling thread and updates this wrapper's own payload. Each failure message
        /// goes to OnError, OnFinished is not called, and the COM callback is released afterwards.
        /// A null callback is allowed, in which case failures are only collected.
        /// </summary>
        public void RefreshLinkedData(IVdfPayloadRefreshCallback callback)
        {
            try
            {
                IDictionary<string, string> failures;
                UpdateAllLinkedFields(out failures);
                CallOnErrorForAllFailures(callback, failures);
                VdfGuestModuleHelper.ReleaseCallback(callback);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public IVdfPayloadRefresher RefreshLinkedDataAsync(IVdfPayloadRefreshCallback callback)
        {
            // Starts the worker at once. The returned refresher lets the client cancel the refresh
            // or swap its callback.
            return RefreshLinkedDataAsync(callback, true);
        }

        public string GetAutoDescription()
        {
            try
            {
                return payload.GetAutoDescription();
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// Passing false for autoStartRefresh leaves the refresher prepared but idle, so internal
        /// callers can start it later with StartRefresh. Callback is set before
        /// RefreshLinkedDataAsync because that call throws when no callback is set.
        /// </summary>
        internal VdfPayloadRefresherGuestModule RefreshLinkedDataAsync(IVdfPayloadRefreshCallback callback, bool autoStartRefresh)
        {
            try
            {
                var refresher = new VdfPayloadRefresherGuestModule {Callback = callback};
                refresher.RefreshLinkedDataAsync(this);
                if (autoStartRefresh)
                {
                    refresher.StartRefresh();
                }

                return refresher;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        internal VdfPayloadGuestModule Clone()
        {
            // Gives the asynchronous refresh its own wrapper around payload.Clone(), leaving this
            // wrapper's payload field untouched.
            return new VdfPayloadGuestModule(payload.Clone());
        }

        internal void CallOnErrorForAllFailures(IVdfPayloadRefreshCallback callback, IDictionary<string, string> failures)
        {
            // If either argument is null, there is nothing to report.
            if ((callback == null) || (failures == null))
            {
                return;
            }

            // Only the messages are sent and the keys are dropped. Two failures give two OnError
            // calls.
            foreach (string failure in failures.Values)
            {
                callback.OnError(failure);
            }
        }

        internal void UpdateAllLinkedFields(out IDictionary<string, string> failures)
        {
            // A fresh dictionary is made on each call, so failures from an earlier refresh never
            // carry over.
            failures = new Dictionary<string, string>();
            PayloadUpdater.UpdateAllLinkedFields(payload, failures);
        }

        /// <summary>
        /// Not readonly because Load replaces it.
        /// </summary>
        private Payload payload;
    }
}
