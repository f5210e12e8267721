/*
 * COM interface the embedding host implements so the guest can ask for the user and host values
 * and report created or canceled orders.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.OrderMgt.Interop.Wpf
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("F25F5AE0-60E3-47D1-83A0-E26BF6BF4169")]
    public interface IOrderMgtHost
    {
        string GetLoggedInUser();
        void OnOrderCreated(String assetEntry);
        void OnImageOrderCreated(String expectedMediaUrl);
        void OnOrderCanceled();
        string GetHostKeys();
        String GetHostValue(String key);
    }
}
