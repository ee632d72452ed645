// Stand-in for the game engine's Ping: a real ICMP echo (System.Net.NetworkInformation.Ping) in the
// background; time is the round trip in milliseconds, -1 when it failed.
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class Ping
	{
		private readonly Task<int> m_task;

		public Ping(string address)
		{
			m_task = Task.Run(async () =>
			{
				try
				{
					using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
					{
						System.Net.NetworkInformation.PingReply reply = await ping.SendPingAsync(address, 4000);
						return reply.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)reply.RoundtripTime : -1;
					}
				}
				catch (System.Exception)
				{
					return -1;
				}
			});
		}

		public bool isDone { get { return m_task.IsCompleted; } }
		public int time { get { return m_task.IsCompleted ? m_task.Result : -1; } }
	}
}
