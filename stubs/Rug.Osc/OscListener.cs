// Stands in for the OSC library's listener (Rug.Osc.OscListener), which is not served: receives
// OSC packets on a UDP port of this machine's loopback address and hands each message (bundles
// opened) to the handlers attached to its address.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Rug.Osc
{
	public delegate void OscMessageEvent(OscMessage message);

	public class OscListener : IDisposable
	{
		readonly int m_port;
		readonly Dictionary<string, OscMessageEvent> m_handlers = new Dictionary<string, OscMessageEvent>();
		Socket m_socket;
		Thread m_thread;
		volatile bool m_running;

		public OscListener(int port)
		{
			m_port = port;
		}

		public void Attach(string address, OscMessageEvent handler)
		{
			lock (m_handlers)
			{
				OscMessageEvent existing;
				m_handlers.TryGetValue(address, out existing);
				m_handlers[address] = existing + handler;
			}
		}

		public void Detach(string address, OscMessageEvent handler)
		{
			lock (m_handlers)
			{
				OscMessageEvent existing;
				if (!m_handlers.TryGetValue(address, out existing))
					return;
				existing -= handler;
				if (existing == null)
					m_handlers.Remove(address);
				else
					m_handlers[address] = existing;
			}
		}

		public void Connect()
		{
			if (m_running)
				return;
			m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_socket.Bind(new IPEndPoint(IPAddress.Loopback, m_port));
			m_running = true;
			m_thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "OscListener " + m_port };
			m_thread.Start();
		}

		void ReceiveLoop()
		{
			byte[] buffer = new byte[65536];
			while (m_running)
			{
				try
				{
					if (!m_socket.Poll(50000, SelectMode.SelectRead))
						continue;
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int count = m_socket.ReceiveFrom(buffer, ref from);
					Dispatch(OscPacket.Read(buffer, count, (IPEndPoint)from));
				}
				catch (FormatException)
				{
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
					return;
				}
			}
		}

		void Dispatch(OscPacket packet)
		{
			OscBundle bundle = packet as OscBundle;
			if (bundle != null)
			{
				for (int i = 0; i < bundle.Count; i++)
					Dispatch(bundle[i]);
				return;
			}
			OscMessage message = (OscMessage)packet;
			OscMessageEvent handler;
			lock (m_handlers)
				m_handlers.TryGetValue(message.Address, out handler);
			if (handler == null)
				return;
			try
			{
				handler(message);
			}
			catch (Exception)
			{
				// A failing handler must not stop the listener.
			}
		}

		public void Dispose()
		{
			m_running = false;
			if (m_thread != null && m_thread != Thread.CurrentThread)
				m_thread.Join(1000);
			if (m_socket != null)
				m_socket.Close();
			m_socket = null;
			m_thread = null;
		}
	}
}
