/*
 * Wraps one TCP socket that either listens and hands each incoming connection to
 * ConnectionRequest, or connects out to RemoteIP and RemotePort. Once Accept or a finished connect
 * marks it Connected, a chain of asynchronous receives decodes UTF-8 into a shared text buffer and
 * raises DataArrival, and GetData drains that buffer. The socket field names the one live socket,
 * so callbacks from a socket that Drop has replaced stay silent, and failures go through Fail to
 * the Error state and HandleError.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Winsock_Control
{
	public enum WinsockStates
	{
		Closed,
		Listening,
		Connecting,
		Connected,
		Closing,
		Error
	}

	/// <summary>
	/// A TCP socket component: it listens, accepts, connects, sends and receives UTF-8 text.
	/// Its events are raised on socket threads.
	/// </summary>
	public class Winsock : System.ComponentModel.Component
	{
		public delegate void ConnectionRequestEventHandler(Winsock sender, Socket requestID);
		public delegate void StateChangedEventHandler(Winsock sender, WinsockStates state);
		public delegate void DataArrivalEventHandler(Winsock sender, int BytesTotal);
		public delegate void HandleErrorEventHandler(Winsock sender, string Description, string Method, string myEx);

		public event ConnectionRequestEventHandler ConnectionRequest;
		public event StateChangedEventHandler StateChanged;
		public event DataArrivalEventHandler DataArrival;
		public event HandleErrorEventHandler HandleError;

		private Socket socket;//The listening or connected socket, null when none is held
		private WinsockStates state = WinsockStates.Closed;
		/// <summary>
		/// One buffer serves every receive, which holds because the next BeginReceive is only
		/// issued after the previous read has been decoded.
		/// </summary>
		private byte[] buffer = new byte[8192];
		/// <summary>
		/// Keeps the trailing bytes of a UTF-8 character split across two reads, so a two-byte
		/// character whose first byte ends one read comes out with the next read.
		/// </summary>
		private Decoder decoder;
		private StringBuilder received = new StringBuilder();

		public Winsock()
		{
		}

		public Winsock(int localPort)
		{
			LocalPort = localPort;
		}

		public int LocalPort { get; set; }
		public string RemoteIP { get; set; }
		public int RemotePort { get; set; }

		public WinsockStates GetState
		{
			get { return state; }
		}

		public void Listen()
		{
			try
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				socket.Bind(new IPEndPoint(IPAddress.Any, LocalPort));
				// Up to 10 connections may wait here to be accepted.
				socket.Listen(10);
				SetState(WinsockStates.Listening);
				socket.BeginAccept(new AsyncCallback(OnAccept), socket);
			}
			catch(Exception myEx)
			{
				Fail(myEx, "Listen");
			}
		}

		private void OnAccept(IAsyncResult ar)
		{
			Socket listener = (Socket)ar.AsyncState;
			try
			{
				Socket requestID = listener.EndAccept(ar);
				if(ConnectionRequest != null)
				{
					ConnectionRequest(this, requestID);
				}
				listener.BeginAccept(new AsyncCallback(OnAccept), listener);//Go on listening
			}
			catch(Exception myEx)
			{
				if(listener == socket)//A socket that Close dropped ends quietly
				{
					Fail(myEx, "Listen");
				}
			}
		}

		public void Accept(Socket requestID)
		{
			Drop();//Close any earlier connection
			socket = requestID;
			SetState(WinsockStates.Connected);
			StartReceiving(requestID);
		}

		public void Connect()
		{
			try
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				SetState(WinsockStates.Connecting);
				// IPAddress.Parse throws on text that is not an address, and that ends in Fail as
				// a Connect error.
				socket.BeginConnect(IPAddress.Parse(RemoteIP), RemotePort, new AsyncCallback(OnConnect), socket);
			}
			catch(Exception myEx)
			{
				Fail(myEx, "Connect");
			}
		}

		private void OnConnect(IAsyncResult ar)
		{
			Socket client = (Socket)ar.AsyncState;
			try
			{
				client.EndConnect(ar);
				SetState(WinsockStates.Connected);
				StartReceiving(client);
			}
			catch(Exception myEx)
			{
				if(client == socket)
				{
					Fail(myEx, "Connect");
				}
			}
		}

		public void Send(string data)
		{
			try
			{
				// Sends synchronously on the calling thread; with no socket held, the null
				// reference ends in Fail as a Send error.
				socket.Send(Encoding.UTF8.GetBytes(data));
			}
			catch(Exception myEx)
			{
				Fail(myEx, "Send");
			}
		}

		private void StartReceiving(Socket connected)
		{
			// A fresh decoder for each connection, so bytes left over from an earlier link never
			// join the new text.
			decoder = Encoding.UTF8.GetDecoder();
			connected.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), connected);
		}

		private void OnReceive(IAsyncResult ar)
		{
			Socket connected = (Socket)ar.AsyncState;
			try
			{
				int BytesTotal = connected.EndReceive(ar);
				if(BytesTotal == 0)//The peer closed the link
				{
					if(connected == socket)
					{
						Close();
					}
					return;
				}
				// Counting first sizes chars exactly, and the count leaves out bytes the decoder
				// holds back for the next read.
				char[] chars = new char[decoder.GetCharCount(buffer, 0, BytesTotal)];
				decoder.GetChars(buffer, 0, BytesTotal, chars, 0);
				// GetData may run on another thread, so both sides lock the same builder.
				lock(received)
				{
					received.Append(chars);
				}
				if(DataArrival != null)
				{
					// BytesTotal is the byte count of this read, not the number of characters
					// appended.
					DataArrival(this, BytesTotal);
				}
				connected.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), connected);
			}
			catch(Exception myEx)
			{
				if(connected == socket)
				{
					Fail(myEx, "Receive");
				}
			}
		}

		/// <summary>
		/// Hands over the text received so far and empties the buffer.
		/// </summary>
		public void GetData(ref string data)
		{
			lock(received)
			{
				data = received.ToString();
				received.Length = 0;
			}
		}

		public void Close()
		{
			SetState(WinsockStates.Closing);
			Drop();
			SetState(WinsockStates.Closed);
		}

		//Close the socket held, if any, so that its pending accept or receive ends quietly
		private void Drop()
		{
			Socket held = socket;
			// Cleared before closing, so the callbacks this close ends see a different socket and
			// stay quiet.
			socket = null;
			if(held != null)
			{
				held.Close();
			}
		}

		private void Fail(Exception myEx, string Method)
		{
			// Drop comes first, so callbacks of the failed socket cannot report it a second time.
			Drop();
			SetState(WinsockStates.Error);
			if(HandleError != null)
			{
				HandleError(this, myEx.Message, Method, myEx.ToString());
			}
		}

		private void SetState(WinsockStates newState)
		{
			state = newState;
			if(StateChanged != null)
			{
				StateChanged(this, newState);
			}
		}
	}
}
