/*
 * Bridges .NET event subscriptions to COM connection points for the server's three events. Each +=
 * builds a sink helper carrying only that one delegate, advises it on the connection point found
 * through the container, and stores it with its cookie. Each -= removes and unadvises the first
 * helper whose delegate for that event equals the handler. Every accessor locks the provider. The
 * connection point and helper list exist only while at least one helper is registered, and Init
 * rebuilds them when needed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TangentAPI
{
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _ITAServerEvents_SinkHelper : _ITAServerEvents
	{
		#region Initialization

		internal  _ITAServerEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ReceivedDataFromClientDelegate = null;
			m_ConnectedClientDelegate = null;
			m_DisconnectedClientDelegate = null;
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Calls the delegate only when this helper was created for ReceivedDataFromClient; helpers
		/// for the other two events skip the call.
		/// </summary>
		public void ReceivedDataFromClient(int ClientID, object data)
		{
			if(m_ReceivedDataFromClientDelegate != null)
				m_ReceivedDataFromClientDelegate(ClientID, data);
		}

		/// <summary>
		/// A helper from another accessor has this delegate null and ignores the call.
		/// </summary>
		public void ConnectedClient(int ClientID)
		{
			if(m_ConnectedClientDelegate != null)
				m_ConnectedClientDelegate(ClientID);
		}
	
		/// <summary>
		/// Passes the ID through unchanged, the same one ConnectedClient reported earlier.
		/// </summary>
		public void DisconnectedClient(int ClientID)
		{
			if(m_DisconnectedClientDelegate != null)
				m_DisconnectedClientDelegate(ClientID);
		}

		#endregion

		#region Data Members

		public _ITAServerEvents_ReceivedDataFromClientEventHandler m_ReceivedDataFromClientDelegate;
		public _ITAServerEvents_ConnectedClientEventHandler m_ConnectedClientDelegate;
		public _ITAServerEvents_DisconnectedClientEventHandler m_DisconnectedClientDelegate;
		/// <summary>
		/// Cookie returned by Advise, needed later to Unadvise this helper.
		/// </summary>
		public int m_dwCookie;

		#endregion
	}

	#region _ITAServerEvents_EventProvider Class

	internal sealed partial class _ITAServerEvents_EventProvider : _ITAServerEvents_Event, IDisposable
	{

		#region Initialization
	
		/// <summary>
		/// Looks up the connection point for the _ITAServerEvents interface ID and starts an empty
		/// helper list.
		/// </summary>
		private void Init()
		{
			Guid g = typeof(_ITAServerEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref g, out m_ConnectionPoint);
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public _ITAServerEvents_EventProvider(Object container)
		{
			// The cast happens at once, so a container lacking IConnectionPointContainer fails
			// here with InvalidCastException.
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) container;
		}

		public void Dispose()
		{
			Finalize();
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Event Handling

		public event _ITAServerEvents_ReceivedDataFromClientEventHandler ReceivedDataFromClient
		{
			add 
			{
				// Locking the provider keeps concurrent subscriptions from racing on Init and the
				// helper list.
				lock(this)
				{
					if(m_ConnectionPoint == null)
						Init();

					_ITAServerEvents_SinkHelper helper = new _ITAServerEvents_SinkHelper();
					int cookie = 0;
					// Advise runs before the delegate is stored, and until then a call on this
					// helper does nothing.
					m_ConnectionPoint.Advise(helper, out cookie);
					helper.m_dwCookie = cookie;
					helper.m_ReceivedDataFromClientDelegate = value;
					m_aEventSinkHelpers.Add(helper);
				}
			}

			remove 
			{
				lock(this)
				{
					// With no helpers registered, removal returns without looking up the
					// connection point.
					if(m_aEventSinkHelpers == null)
						return;

					int helperNum = m_aEventSinkHelpers.Count;
					for(int i=0; i<helperNum; i++)
					{
						_ITAServerEvents_SinkHelper helper = (_ITAServerEvents_SinkHelper) m_aEventSinkHelpers[i];
						// Delegate equality matches the same target and method, so a handler added
						// twice needs two removals, each dropping the first match.
						if(helper.m_ReceivedDataFromClientDelegate != null && helper.m_ReceivedDataFromClientDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							// helperNum was counted before removal, so 1 means the list is now
							// empty; both fields are cleared and the next add calls Init again.
							if(helperNum == 1
							) {
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		public event _ITAServerEvents_ConnectedClientEventHandler ConnectedClient
		{
			add 
			{
				lock(this)
				{
					// Init runs whenever the connection point is null, that is before the first
					// subscription and after the last removal.
					if(m_ConnectionPoint == null)
						Init();

					_ITAServerEvents_SinkHelper helper = new _ITAServerEvents_SinkHelper();
					int cookie = 0;
					m_ConnectionPoint.Advise(helper, out cookie);
					helper.m_dwCookie = cookie;
					helper.m_ConnectedClientDelegate = value;
					m_aEventSinkHelpers.Add(helper);
				}
			}

			remove 
			{
				lock(this)
				{
					if(m_aEventSinkHelpers == null)
						return;

					int helperNum = m_aEventSinkHelpers.Count;
					for(int i=0; i<helperNum; i++)
					{
						_ITAServerEvents_SinkHelper helper = (_ITAServerEvents_SinkHelper) m_aEventSinkHelpers[i];
						// Only helpers made by the ConnectedClient accessor hold this delegate, so
						// helpers for the other events are skipped.
						if(helper.m_ConnectedClientDelegate != null && helper.m_ConnectedClientDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							if(helperNum == 1
							) {
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		public event _ITAServerEvents_DisconnectedClientEventHandler DisconnectedClient
		{
			add 
			{
				lock(this)
				{
					if(m_ConnectionPoint == null)
						Init();

					_ITAServerEvents_SinkHelper helper = new _ITAServerEvents_SinkHelper();
					int cookie = 0;
					m_ConnectionPoint.Advise(helper, out cookie);
					helper.m_dwCookie = cookie;
					helper.m_DisconnectedClientDelegate = value;
					m_aEventSinkHelpers.Add(helper);
				}
			}

			remove 
			{
				lock(this)
				{
					if(m_aEventSinkHelpers == null)
						return;

					int helperNum = m_aEventSinkHelpers.Count;
					for(int i=0; i<helperNum; i++)
					{
						_ITAServerEvents_SinkHelper helper = (_ITAServerEvents_SinkHelper) m_aEventSinkHelpers[i];
						// An unmatched handler leaves the list and the connection point unchanged.
						if(helper.m_DisconnectedClientDelegate != null && helper.m_DisconnectedClientDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							if(helperNum == 1
							) {
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		#endregion

		#region Data Members
	
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		private System.Collections.ArrayList m_aEventSinkHelpers;
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		#endregion
	}

	#endregion
}
