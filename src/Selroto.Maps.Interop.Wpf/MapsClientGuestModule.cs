/*
 * Hosts a FullMapsClient WPF control behind a COM-visible guest module. Settings that arrive
 * through Configure, SetXML and SetPreviewServer are kept in fields. If the control already exists
 * they are also forwarded to it at once; if not, CreateVisual applies them when it builds the
 * control. When the control unloads, the module drops its reference, so the next CreateVisual
 * builds a new control from the stored settings. An AssemblyResolve handler is added in the
 * constructor and removed in the finalizer, so this module can load dependencies the runtime could
 * not find.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Maps.Client;

namespace Selroto.Maps.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("8910C4E8-419A-45B9-9A49-039BF04FB4E3")]
    public class MapsClientGuestModule : GuestModuleBase, IMapsClientInterface
    {
        private FullMapsClient MapsClientClass;
        private IMapsClientCallback MapsClientCallback;
        private string _serverName;
        private string _xml;
        private string _previewServerURI;
        private string _payloadURI;
        private string _sceneName;
        private bool _isTemplate;
        public MapsClientGuestModule()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MapsClientsAssemblyResolveEventHandler);
        }

        /// <summary>
        /// Clearing the field makes GetXML return empty and CleanUp do nothing until CreateVisual
        /// builds a new control.
        /// </summary>
        private void MapsClientClass_Unloaded(object sender, RoutedEventArgs e)
        {
            MapsClientClass.Unloaded -= MapsClientClass_Unloaded;
            MapsClientClass = null;
        }

        ~MapsClientGuestModule()
        {
            // A new delegate for the same instance and method compares equal to the one added, so
            // this removes the handler registered in the constructor.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(MapsClientsAssemblyResolveEventHandler);
        }

        private Assembly MapsClientsAssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            Assembly asmResolved = null;
            string path = string.Empty;
            // A missing key makes GetValue return null, which becomes empty. Path.Combine then
            // yields a bare file name, which File.Exists resolves against the current directory.
            var vizWorldPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\[selroto]\viz|world", "Path", "") ?? string.Empty;
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyName[] refs = asm.GetReferencedAssemblies();
            // This matches only when the requested name is exactly a referenced assembly's simple
            // name. A full display name such as "Name, Version=..." goes to the registry folder
            // instead.
            AssemblyName asmName = Array.Find(refs, (a) => a.Name == args.Name);
            if (asmName != null)
            {
                asmResolved = Assembly.LoadFrom(asmName.CodeBase);
            }
            else
            {
                // Takes the simple name before the first comma, e.g. "Selroto.Maps.Client,
                // Version=..." becomes "Selroto.Maps.Client.dll". A name with no comma makes
                // Substring throw.
                path = Path.Combine(vizWorldPath, args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll");
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    asmResolved = Assembly.LoadFrom(path);
                }
            }
            // Returning null leaves the assembly unresolved, and the runtime goes on with its
            // normal failure.
            return asmResolved;
        }

        public void Configure(string ServerName)
        {
            // The server name is stored even when the control exists, so a control rebuilt after
            // Unloaded gets it again.
            _serverName = ServerName;
            if (MapsClientClass != null)
            {
                MapsClientClass.WorldServer = _serverName;
            }
        }
        public void SetPreviewServer(string previewServerURI, string payloadURI, string sceneName, bool isTemplate = false)
        {
            // The stored settings are replaced only when both URIs are non-empty. For example, a
            // call with an empty payload keeps the earlier stored values and forwards nothing.
            if (!string.IsNullOrEmpty(previewServerURI) && !string.IsNullOrEmpty(payloadURI))
            {
                _previewServerURI = previewServerURI;
                _payloadURI = payloadURI;
                _sceneName = sceneName;
                _isTemplate = isTemplate;
            }
            if (MapsClientClass != null)
            {
                if (string.IsNullOrEmpty(previewServerURI) || string.IsNullOrEmpty(payloadURI))
                {
                    return;
                }
                try
                {
                    // new Uri throws on relative or malformed strings. The catch turns that into a
                    // message box, and the COM caller sees no exception.
                    MapsClientClass.SetPreviewServer(new Uri(previewServerURI), new Uri(payloadURI), sceneName, isTemplate);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Setting Preview Server failed\nParameters: <{0},{1}>\nError:{2}", previewServerURI, payloadURI, ex.Message));
                }
            }
        }
        public void SetXML(string vXML)
        {
            _xml = vXML;
            if (MapsClientClass != null)
            {
                MapsClientClass.Xml = vXML;
            }
        }

        public string GetXML(int vThumbnailWidth = -1)
        {
            if (MapsClientClass != null)
            {
                return MapsClientClass.GetXmlAndThumbnail(vThumbnailWidth);
            }
            // Before the first CreateVisual, or after an unload, no XML is available and an empty
            // string comes back.
            return string.Empty;
        }

        public void CleanUp()
        {
            if (MapsClientClass != null)
            {
                MapsClientClass.Cleanup();
            }
        }

        protected override Visual CreateVisual()
        {

            try
            {
                if (MapsClientClass == null)
                {
                    // The theme dictionary is merged into the application resources before the
                    // control is built, so the control can find its styles.
                    var dict = new ResourceDictionary { Source = new Uri("pack://application:,,,/Selroto.Maps.Controls;Component/Themes/Generic.xaml") };
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);

                    MapsClientClass = new FullMapsClient();
                    MapsClientClass.WorldServer = _serverName;
                    MapsClientClass.Xml = _xml;
                    MapsClientClass.Unloaded += MapsClientClass_Unloaded;
                    if (_previewServerURI != null)
                    {
                        // The guard above keeps _previewServerURI null unless both URIs were
                        // non-empty, so this replay always passes a full pair.
                        SetPreviewServer(_previewServerURI, _payloadURI, _sceneName, _isTemplate);
                    }
                }
                return MapsClientClass;
            }
            catch
            {
                // Any failure while building the control gives the host a null visual instead of
                // an exception.
                return null;
            }
        }

        protected override IGuestUI CreateWpfGuest(IGuestUIParameters parameters, Visual visual)
        {
            // The as-cast leaves the field null when the module parameter does not implement the
            // callback interface.
            MapsClientCallback = parameters.ModuleSpecificParameter as IMapsClientCallback;
            return base.CreateWpfGuest(parameters, visual);
        }
    }
}
