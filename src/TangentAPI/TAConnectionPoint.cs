/*
 * Keeps the advised event sinks in a table keyed by integer cookies. It acts as both the container
 * and its only connection point, whatever interface ID is asked for. Advise, Unadvise and GetSinks
 * all lock the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace TangentAPI
{
	// The connection point of a TAServerClass or TAClientClass, and its container: it keeps the advised sinks.
	internal sealed class TAConnectionPoint : IConnectionPointContainer, IConnectionPoint
	{
		#region Operations

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			ppCP = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			lock(m_Sinks)
			{
				// Cookies count up from 1: the first Advise gets 1, the second 2.
				pdwCookie = ++m_LastCookie;
				m_Sinks.Add(pdwCookie, pUnkSink);
			}
		}

		public void Unadvise(int dwCookie)
		{
			lock(m_Sinks)
				m_Sinks.Remove(dwCookie);
		}

		public object[] GetSinks()
		{
			// Returns a copy, so callers can walk the sinks outside the lock while others advise
			// or unadvise.
			lock(m_Sinks)
				return new List<object>(m_Sinks.Values).ToArray();
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			throw new NotImplementedException();
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			throw new NotImplementedException();
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Data Members

		private readonly Dictionary<int, object> m_Sinks = new Dictionary<int, object>();
		private int m_LastCookie;

		#endregion
	}
}
