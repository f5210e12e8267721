/*
 * Declares the COM contract of a master template guest module built on IMseGuestModule: it loads
 * templates from a path, refreshes a named model, and opens, checks or creates combo templates
 * from a selection.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [Guid("A7495D50-6F79-4A0D-BFDE-917AF8826C02")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMasterTemplate : IMseGuestModule
    {
        void RefreshModel(string name, bool waitForMasterTemplate);
        void RefreshModelWhenSceneInfoIsChanged(String name, String sceneInfoName);
        void LoadMasterTemplates(String path);
        void OpenComboTemplateEditor(IInteropList selectedTemplates);
        void CreateComboTemplate(String name, IInteropList selectedTemplates);
        String CanOpenComboTemplateEditor(IInteropList selectedTemplates);
    }
}
