// Stand-in for a Medal of Honor game server: answers each UDP getstatus datagram with a status
// response, "\xFF\xFF\xFF\xFFstatusResponse\n" and \key\value pairs taken from its arguments.
// Usage: GameServer.exe <port> <key> <value> [<key> <value> ...]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
	public class GameServer
	{
		static void Main(string[] args)
		{
			StringBuilder reply = new StringBuilder("\xFF\xFF\xFF\xFFstatusResponse\n");
			for (int i = 1; i + 1 < args.Length; i += 2)
				reply.Append("\\" + args[i] + "\\" + args[i + 1]);
			byte[] answer = Encoding.GetEncoding(28591).GetBytes(reply.Append("\n").ToString());

			UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])));
			while (true)
			{
				IPEndPoint from = null;
				byte[] query = udp.Receive(ref from);
				if (Encoding.ASCII.GetString(query).Contains("getstatus"))
					udp.Send(answer, answer.Length, from);
			}
		}
	}
}
