/*
 * Three states: Discovering, NotAvailable and Available, numbered 0 to 2.
 */
using System.Net.Sockets;

namespace Lidgren.Network
{
	public enum UPnPStatus
	{
		Discovering,
		NotAvailable,
		Available,
	}
}
