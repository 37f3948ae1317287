/*
 * Defines the server's outgoing dispatch interface with three events at DispIds 1 to 3. It also
 * defines the matching .NET delegates and the event interface that routes += and -= through
 * _ITAServerEvents_EventProvider.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TangentAPI
{
	[ComImport]
	[Guid("9A033062-F924-4894-9EF4-6A991BA302FB")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _ITAServerEvents
	{
		#region Operations

		/// <summary>
		/// Each event carries the ID the server assigned on connection, so handlers can tell
		/// clients apart.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] void ReceivedDataFromClient(int ClientID, [MarshalAs(UnmanagedType.Struct)] object data);
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] void ConnectedClient(int ClientID);
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(3)] void DisconnectedClient(int ClientID);

		#endregion
	} // interface _ITAServerEvents

	[ComVisible(false)]
	public delegate void _ITAServerEvents_ReceivedDataFromClientEventHandler(int ClientID, [MarshalAs(UnmanagedType.Struct)] object data);
	[ComVisible(false)]
	public delegate void _ITAServerEvents_ConnectedClientEventHandler(int ClientID);
	[ComVisible(false)]
	public delegate void _ITAServerEvents_DisconnectedClientEventHandler(int ClientID);

	/// <summary>
	/// Links the events to the provider class, which turns each subscription into an advised sink
	/// helper.
	/// </summary>
	[ComEventInterface(typeof(_ITAServerEvents), typeof(_ITAServerEvents_EventProvider))]
	[ComVisible(false)]
	public interface _ITAServerEvents_Event
	{
		event _ITAServerEvents_ReceivedDataFromClientEventHandler ReceivedDataFromClient;
		event _ITAServerEvents_ConnectedClientEventHandler ConnectedClient;
		event _ITAServerEvents_DisconnectedClientEventHandler DisconnectedClient;
	}
}
