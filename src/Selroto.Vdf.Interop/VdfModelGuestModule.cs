/*
 * Holds one VDF model for COM clients and bridges it to XML and to payloads. The model stays null
 * until Load reads model XML or LoadFromSceneInfoXml converts scene-info XML, and each of these
 * calls replaces it. Save writes the model back out, Instanciate wraps a new payload made from it,
 * and CreateModelWithExtraFields combines the models of two wrappers in a third. Most members log
 * any exception to Trace and rethrow it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Converters.Vdom;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [Guid("B636956C-FCF4-44EB-B3E3-A5FB21ABA130")]
    public class VdfModelGuestModule : IVdfModel
    {
        /// <summary>
        /// Null and empty strings both throw ArgumentNullException, which is logged and rethrown.
        /// If reading fails, the previous model is kept because the assignment never runs.
        /// </summary>
        public void Load(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    throw new ArgumentNullException("xml", "No XML string given to load a VDF model from.");
                }

                var modelReader = XmlReader.Create(new StringReader(xml));
                model = VdfSerializer.ReadModel(modelReader);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public void LoadFromSceneInfoXml(string sceneInfoXml)
        {
            try
            {
                // Replaces any model loaded before with one converted from the scene-info XML.
                model = ModelConverter.CreateModelFromSceneInfo(new Converters.Vdom.SceneInfo(sceneInfoXml));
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
                // With no model loaded, Save returns an empty string instead of failing.
                if (model == null)
                {
                    return string.Empty;
                }

                var builder = new StringBuilder();
                // The XML declaration is left out of the returned string.
                var writerSettings = new XmlWriterSettings {OmitXmlDeclaration = true};
                using (XmlWriter modelWriter = XmlWriter.Create(builder, writerSettings))
                {
                    VdfSerializer.WriteModel(model, modelWriter);
                }

                return (builder.Length > 0) ? builder.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public IVdfPayload Instanciate()
        {
            try
            {
                // Needs a loaded model: calling it before Load or LoadFromSceneInfoXml fails on
                // the null model, and the error is logged and rethrown. Each call wraps a new
                // payload.
                return new VdfPayloadGuestModule(model.CreatePayload());
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        /// <summary>
        /// There are three cases. With no model here, other is returned as it is, even when it is
        /// null. If other is null, this is returned. Otherwise a new wrapper holds this model
        /// merged with the other model. other must be a VdfModelGuestModule, or the cast throws
        /// InvalidCastException, which this method does not log.
        /// </summary>
        public IVdfModel CreateModelWithExtraFields(IVdfModel other)
        {
            var otherModel = (VdfModelGuestModule)other;
            
            if (model != null)
            {
                if (other == null)
                {
                    return this;
                }

                return new VdfModelGuestModule
                {
                    model = model.MergedWith(otherModel.model)
                };
            }
            
            return other;
        }

        #region Private classes
        private class FieldNameComparer : IEqualityComparer<FieldDef>
        {
            public bool Equals(FieldDef x, FieldDef y)
            {
                return x.Name == y.Name;
            }

            public int GetHashCode(FieldDef obj)
            {
                return obj.Name.GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// Null until a load succeeds. CreateModelWithExtraFields sets it directly on the new
        /// instances it creates.
        /// </summary>
        private Model model;
    }
}
