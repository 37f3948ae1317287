/*
 * Declares the server's COM contract as a dual, dispatchable interface with DispIds 1 to 11. These
 * cover startup and shutdown, sending to one or all clients, listing and dropping clients, UDP
 * address broadcasting, listening control and local address lookup. A second interface shares its
 * GUID, pairs it with the server events and maps creation to TAServerClass.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TangentAPI
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("97BCAE6A-5815-42B9-8256-42633EB67470")]
	public interface ITAServer
	{
		/// <summary>
		/// Only records the address, port and limit; StartListening must follow before any client
		/// can connect.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] void Startup([In] [MarshalAs(UnmanagedType.BStr)] string ipAddress, [In] short tcpPort, [In] int maxClientConnections );
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] void ShutDown();
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(3)] void SendDataToClient([In] int ClientID, [In] [MarshalAs(UnmanagedType.Struct)] object data);
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(4)] void SendDataToAllClients([In] [MarshalAs(UnmanagedType.Struct)] object data);
		/// <summary>
		/// Returns a VARIANT that the implementation fills with an int array of the current client
		/// IDs.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(5)] [return:MarshalAs(UnmanagedType.Struct)] object GetConnectedClientIDs();
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(6)] void DisconnectClient([In] int ClientID);
	
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(7)] void StartBroadcastingIPAddress([In] short udpPort);
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(8)] void StopBroadcastingIPAddress();
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(9)] void StartListening();
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(10)] void StopListening();
		/// <summary>
		/// Returns a VARIANT holding a string array of the machine's IPv4 addresses.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(11)] [return:MarshalAs(UnmanagedType.Struct)] object GetIPAddresses();
	}

	[ComImport]
	[Guid("97BCAE6A-5815-42B9-8256-42633EB67470")]
	[CoClass(typeof(TAServerClass))]
	public interface TAServer : ITAServer, _ITAServerEvents_Event
	{
	}
}
