/*
 * Wraps a connected Socket with blocking send and receive helpers that report socket errors
 * through their return values instead of exceptions, plus two ways to test whether the peer is
 * still there. SocketId and SocketName raise PropertyChanged only when the value changes, so the
 * object can back a bound UI. ClientSocket must be set, by the constructor or directly, before any
 * other method is called.
 */
using System.ComponentModel;
using System.Net.Sockets;

namespace BigDataClientLib
{
	public class BaseSocket : INotifyPropertyChanged
	{	public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local first keeps a subscriber removed on another thread
			// from causing a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private int socketId;

		public Socket ClientSocket;

		private string socketName;


		public int SocketId
		{
			get => socketId;
			set
			{
				if (value == socketId) return;
				socketId = value;
				OnPropertyChanged("SocketId");
			}
		}

		public string SocketName
		{
			get => socketName;
			set
			{
				if (value == socketName) return;
				socketName = value;
				OnPropertyChanged("SocketName");
			}
		}


		public BaseSocket()
		{
		}

		public BaseSocket(Socket clientSocket)
		{
			ClientSocket = clientSocket;
		}

		/// <summary>
		/// A count of zero sends the whole buffer; otherwise only the first nrBytes are sent. On a
		/// SocketException the result is 0.
		/// </summary>
		public int Send(byte[] byteBuffer, int nrBytes)
		{
			int nrOfBytesSent = 0;
			try
			{
				if (nrBytes == 0)
				{
					nrOfBytesSent = ClientSocket.Send(byteBuffer, SocketFlags.None);
				}
				else
				{
					nrOfBytesSent = ClientSocket.Send(byteBuffer, nrBytes, SocketFlags.None);
				}

				return nrOfBytesSent;
			}
			catch (SocketException)
			{
				return nrOfBytesSent;
			}
		}

		public int Read(byte[] byteBuffer)
		{
			int nrOfBytesRead = 0;
			try
			{
				nrOfBytesRead = ClientSocket.Receive(byteBuffer);
				return nrOfBytesRead;
			}
			catch (SocketException)
			{
				return nrOfBytesRead;
			}
		}

		/// <summary>
		/// Makes one Receive into the start of the buffer, so it may return fewer than nrBytes; 0
		/// comes back when the peer closed or a socket error occurred.
		/// </summary>
		public int Read(byte[] byteBuffer, int nrBytes)
		{
			int nrOfBytesRead = 0;

			try
			{
				nrOfBytesRead = ClientSocket.Receive(byteBuffer, 0, nrBytes, SocketFlags.None);
				return nrOfBytesRead;
			}
			catch (SocketException)
			{
				return nrOfBytesRead;
			}
		}

		/// <summary>
		/// Loops until exactly nrBytes have arrived, asking each time only for the remainder at the
		/// current offset: for 10 bytes, a first Receive of 4 leads to a request for 6 at offset 4.
		/// A zero-byte Receive or a socket error returns null and drops any partial data.
		/// </summary>
		public byte[] Read(int nrBytes)
		{
			int nrBytesRead = 0;
			int nrOfBytesRead = 0;
			byte[] buffer = new byte[nrBytes];

			try
			{
				while (nrOfBytesRead < nrBytes)
				{
					nrBytesRead = ClientSocket.Receive(buffer, nrOfBytesRead, nrBytes - nrOfBytesRead,
						SocketFlags.None);
					if (nrBytesRead==0) return null;
					nrOfBytesRead += nrBytesRead;
				}

				return buffer;
			}
			catch (SocketException)
			{
				return null;
			}
		}

		/// <summary>
		/// A zero-length non-blocking send refreshes the socket's Connected state without waiting,
		/// and finally restores the caller's blocking mode; other errors are shown under name.
		/// </summary>
		public bool CheckForConnection(string name = "")
		{
			bool saveBlocking = ClientSocket.Blocking;
			try
			{
				byte[] a = new byte[1];
				/* Set the socket blocking flag to false. */
				ClientSocket.Blocking = false;

				/* Send an empty array. */
				ClientSocket.Send(a, 0, SocketFlags.None);
			}
			catch (SocketException se)
			{
				if (!se.NativeErrorCode.Equals(10035))
				{
					//WinSockError 10035 == WSAEWOULDBLOCK
					UiMessage.Display(name, "Disconnected: error code: " + se.NativeErrorCode, UiMessage.eType.Error,
						false);
				}
			}
			finally
			{
				ClientSocket.Blocking = saveBlocking;
			}

			return ClientSocket.Connected;
		}

		public bool Connected()
		{
			if (ClientSocket != null)
			{
				// Readable with nothing available means the peer closed, and a closed socket stays
				// so. The looks do not wait: a look that waited for data would wake with the
				// receive thread and lose the bytes to it, so the state must also hold twice.
				if (ClientSocket.Poll(0, SelectMode.SelectRead) && (ClientSocket.Available == 0) &&
					ClientSocket.Poll(0, SelectMode.SelectRead) && (ClientSocket.Available == 0))
				{
					return false;
				}
				else
				{
					return ClientSocket.Connected;
				}
			}
			else
			{
				return false;
			}
		}
	}
}
