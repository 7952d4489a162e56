using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Winsock_Control;
using Winsock_Tester;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Winsock_Tester.Tests
{
	public class FormTests
	{
		//Pump the form's messages until the condition holds, as the running program would
		internal static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while(!condition() && watch.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		static Form1 Server(int port)
		{
			Form1 form = new Form1();
			form.Show();
			form.updownPortNumber.Value = port;
			form.btnListen.PerformClick();
			WaitFor(() => form.lblState.Text == "Listening");
			return form;
		}

		static Form1 Client(int port)
		{
			Form1 form = new Form1();
			form.Show();
			form.rbtnClient.Checked = true;
			form.txtIpAddress.Text = "127.0.0.1";
			form.updownPortNumber.Value = port;
			form.btnConnect.PerformClick();
			WaitFor(() => form.lblState.Text == "Connected");
			return form;
		}

		[Fact]
		public void ListenThenStopListening()
		{
			Form1 server = Server(901);
			Assert.Equal("Stop Listening", server.btnListen.Text);
			server.btnListen.PerformClick();
			WaitFor(() => server.lblState.Text == "Closed" && server.btnListen.Text == "Listen");
			server.Close();
		}

		[Fact]
		public void ClientConnectsExchangesTextAndDisconnects()
		{
			Form1 server = Server(902);
			Form1 client = Client(902);
			WaitFor(() => server.lblState.Text == "Connected" && server.btnListen.Text == "Disconnect");

			client.txtSend.Text = "Hello server";
			client.btnSend.PerformClick();
			WaitFor(() => server.txtReceive.Text.Contains("Hello server"));
			server.txtSend.Text = "Hello client";
			server.btnSend.PerformClick();
			WaitFor(() => client.txtReceive.Text.Contains("Hello client"));

			//A long text arrives in many reads close together, and each is shown once, in order
			string sent = string.Join(";", Enumerable.Range(0, 20000));
			client.txtSend.Text = sent;
			client.btnSend.PerformClick();
			WaitFor(() => server.txtReceive.Text.Replace("\r\n", "") == "Hello server" + sent);

			//The server sees its peer close the link and falls back to listening
			client.btnConnect.PerformClick();
			WaitFor(() => client.lblState.Text == "Closed" && client.btnConnect.Text == "Connect");
			WaitFor(() => server.winsockServer.GetState == WinsockStates.Closed && server.lblState.Text == "Listening");
			client.Close();

			//The listener goes on listening for the next client
			Form1 next = Client(902);
			WaitFor(() => server.lblState.Text == "Connected");
			next.Close();
			server.Close();
		}

		[Fact]
		public void ClosingTheWindowClosesItsSockets()
		{
			Form1 server = Server(905);
			Form1 client = Client(905);
			WaitFor(() => server.lblState.Text == "Connected");
			server.Close();
			WaitFor(() => client.lblState.Text == "Closed");

			//The port is free for a new window at once, and closing a connected client ends its link
			Form1 again = Server(905);
			Form1 second = Client(905);
			WaitFor(() => again.lblState.Text == "Connected");
			second.Close();
			WaitFor(() => again.lblState.Text == "Listening");
			again.Close();
			client.Close();
		}
	}
}
