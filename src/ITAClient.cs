/*
 * Declares the client's COM contract. It is a dual, dispatchable interface whose four calls are
 * fixed by DispIds 1 to 4. A second interface shares its GUID and joins it with the client events,
 * and its CoClass attribute makes creating it produce a TAClientClass.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TangentAPI
{
    [ComImport]
    [Guid("8277DB0D-EE7C-43F4-8974-73ABC1988218")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ITAClient
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void ConnectToServer([In][MarshalAs(UnmanagedType.BStr)] string ipAddress, [In] short tcpPort);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void DisconnectFromServer();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void SendDataToServer([In][MarshalAs(UnmanagedType.Struct)] object data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetServerIPAddress([In] short udpPort);
    }

    [ComImport]
    [Guid("8277DB0D-EE7C-43F4-8974-73ABC1988218")]
    [CoClass(typeof(TAClientClass))]
    public interface TAClient : ITAClient, _ITAClientEvents_Event
    {
    }
}
