/*
 * Drives Winsock directly on loopback; each instance built by Watched writes the Method of any
 * HandleError into the shared errorMethod, which the tests poll to see which operation failed.
 */
using System.Threading;
using Winsock_Control;
using Xunit;

namespace Winsock_Tester.Tests
{
	public class WinsockTests
	{
		string errorMethod;

		Winsock Watched(int remotePort)
		{
			Winsock winsock = new Winsock(0);
			winsock.RemoteIP = "127.0.0.1";
			winsock.RemotePort = remotePort;
			winsock.HandleError += (sender, Description, Method, myEx) => errorMethod = Method;
			return winsock;
		}

		[Fact]
		public void RefusedConnectGivesError()
		{
			Winsock client = Watched(903);//Nothing listens there
			client.Connect();
			FormTests.WaitFor(() => errorMethod == "Connect");
			Assert.Equal(WinsockStates.Error, client.GetState);
		}

		[Fact]
		public void ListenOnPortInUseGivesError()
		{
			Winsock first = Watched(0);
			first.LocalPort = 904;
			first.Listen();
			Winsock second = Watched(0);
			second.LocalPort = 904;
			second.Listen();
			// Binding the held port throws inside Listen itself, so the error is already recorded
			// without waiting.
			Assert.Equal("Listen", errorMethod);
			Assert.Equal(WinsockStates.Error, second.GetState);
			Assert.Equal(WinsockStates.Listening, first.GetState);

			//A deliberate Close ends the pending accept quietly
			errorMethod = null;
			first.Close();
			// Gives the accept callback that Close ends time to run before checking that it stayed
			// silent.
			Thread.Sleep(200);
			Assert.Null(errorMethod);
			Assert.Equal(WinsockStates.Closed, first.GetState);
		}
	}
}
