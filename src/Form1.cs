/*
 * A network test form that works either as a server or as a client, using three
 * Winsock_Control.Winsock objects. The listener waits on the chosen port and passes each
 * connection request to the server socket, which then carries the data; the client socket connects
 * out to a typed address. Every state change starts a thread that marshals to the UI thread, picks
 * the state that matters for the selected role and enables the controls to match. Text from either
 * data socket is read in one shared handler and appended to the receive box. Changing role,
 * loading the form or closing it closes all sockets first.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;

namespace Winsock_Tester
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each state change replaces this with a new thread that is never joined, so it only ever
		/// refers to the latest one.
		/// </summary>
		private System.Threading.Thread StateChangeThread;
		private System.Threading.Thread DisplayDataThread;
		/// <summary>
		/// Written by winsock_DataArrival and read by SafeThread on the display thread.
		/// </summary>
		private string ReceiveString;

		/// <summary>
		/// The listener never carries data: it only raises ConnectionRequest, and winsockServer
		/// accepts the request. winsockClient is replaced by a new instance on each connect
		/// attempt.
		/// </summary>
		internal Winsock_Control.Winsock winsockListener;
		internal Winsock_Control.Winsock winsockClient;
		internal Winsock_Control.Winsock winsockServer;
		internal System.Windows.Forms.Button btnListen;
		internal System.Windows.Forms.Button btnConnect;
		internal System.Windows.Forms.Button btnSend;
		internal System.Windows.Forms.NumericUpDown updownPortNumber;
		internal System.Windows.Forms.Label Label1;
		internal System.Windows.Forms.Label Label2;
		internal System.Windows.Forms.RadioButton rbtnServer;
		internal System.Windows.Forms.RadioButton rbtnClient;
		internal System.Windows.Forms.Label Label3;
		internal System.Windows.Forms.ProgressBar pbListening;
		internal System.Windows.Forms.TextBox txtIpAddress;
		internal System.Windows.Forms.TextBox txtSend;
		internal System.Windows.Forms.TextBox txtReceive;
		internal System.Windows.Forms.Label lblState;
		private System.ComponentModel.IContainer components;

		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}

		public Form1()
		{
			// InitializeComponent also wires Load to rbtnServer_CheckedChanged, so server-mode
			// setup and the address lookup run when the form first loads.
			InitializeComponent();

			//  Add any constructor code after InitializeComponent call
			//
			Application.EnableVisualStyles();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.btnListen = new System.Windows.Forms.Button();
			this.btnConnect = new System.Windows.Forms.Button();
			this.btnSend = new System.Windows.Forms.Button();
			this.updownPortNumber = new System.Windows.Forms.NumericUpDown();
			this.Label1 = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.lblState = new System.Windows.Forms.Label();
			this.rbtnServer = new System.Windows.Forms.RadioButton();
			this.rbtnClient = new System.Windows.Forms.RadioButton();
			this.Label3 = new System.Windows.Forms.Label();
			this.pbListening = new System.Windows.Forms.ProgressBar();
			this.winsockListener = new Winsock_Control.Winsock();
			this.winsockClient = new Winsock_Control.Winsock();
			this.winsockServer = new Winsock_Control.Winsock();
			this.txtIpAddress = new System.Windows.Forms.TextBox();
			this.txtSend = new System.Windows.Forms.TextBox();
			this.txtReceive = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.updownPortNumber)).BeginInit();
			this.SuspendLayout();
			// 
			// btnListen
			// 
			this.btnListen.Location = new System.Drawing.Point(12, 78);
			this.btnListen.Name = "btnListen";
			this.btnListen.Size = new System.Drawing.Size(88, 23);
			this.btnListen.TabIndex = 0;
			this.btnListen.Text = "Listen";
			this.btnListen.Click += new System.EventHandler(this.btnListen_Click);
			// 
			// btnConnect
			// 
			this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnConnect.Location = new System.Drawing.Point(335, 78);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(88, 23);
			this.btnConnect.TabIndex = 1;
			this.btnConnect.Text = "Connect";
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// btnSend
			// 
			this.btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSend.Enabled = false;
			this.btnSend.Location = new System.Drawing.Point(348, 150);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(75, 23);
			this.btnSend.TabIndex = 2;
			this.btnSend.Text = "Send";
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// updownPortNumber
			// 
			this.updownPortNumber.Location = new System.Drawing.Point(371, 26);
			this.updownPortNumber.Maximum = new System.Decimal(new int[] {
																			 1000,
																			 0,
																			 0,
																			 0});
			this.updownPortNumber.Name = "updownPortNumber";
			this.updownPortNumber.Size = new System.Drawing.Size(52, 20);
			this.updownPortNumber.TabIndex = 3;
			this.updownPortNumber.Value = new System.Decimal(new int[] {
																		   80,
																		   0,
																		   0,
																		   0});
			// 
			// Label1
			// 
			this.Label1.AutoSize = true;
			this.Label1.Location = new System.Drawing.Point(306, 8);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(121, 13);
			this.Label1.TabIndex = 4;
			this.Label1.Text = "Application Port Number";
			// 
			// Label2
			// 
			this.Label2.AutoSize = true;
			this.Label2.Location = new System.Drawing.Point(275, 275);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(69, 13);
			this.Label2.TabIndex = 5;
			this.Label2.Text = "Socket State";
			// 
			// lblState
			// 
			this.lblState.AutoEllipsis = true;
			this.lblState.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblState.Location = new System.Drawing.Point(350, 272);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(73, 18);
			this.lblState.TabIndex = 5;
			this.lblState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// rbtnServer
			// 
			this.rbtnServer.AutoSize = true;
			this.rbtnServer.Checked = true;
			this.rbtnServer.Location = new System.Drawing.Point(12, 5);
			this.rbtnServer.Name = "rbtnServer";
			this.rbtnServer.Size = new System.Drawing.Size(56, 17);
			this.rbtnServer.TabIndex = 6;
			this.rbtnServer.TabStop = true;
			this.rbtnServer.Text = "Server";
			this.rbtnServer.UseVisualStyleBackColor = true;
			this.rbtnServer.CheckedChanged += new System.EventHandler(this.rbtnServer_CheckedChanged);
			// 
			// rbtnClient
			// 
			this.rbtnClient.AutoSize = true;
			this.rbtnClient.Location = new System.Drawing.Point(12, 25);
			this.rbtnClient.Name = "rbtnClient";
			this.rbtnClient.Size = new System.Drawing.Size(51, 17);
			this.rbtnClient.TabIndex = 6;
			this.rbtnClient.Text = "Client";
			this.rbtnClient.UseVisualStyleBackColor = true;
			// 
			// Label3
			// 
			this.Label3.AutoSize = true;
			this.Label3.Location = new System.Drawing.Point(182, 8);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(58, 13);
			this.Label3.TabIndex = 4;
			this.Label3.Text = "IP Address";
			// 
			// pbListening
			// 
			this.pbListening.Location = new System.Drawing.Point(13, 56);
			this.pbListening.Name = "pbListening";
			this.pbListening.Size = new System.Drawing.Size(410, 12);
			this.pbListening.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.pbListening.TabIndex = 9;
			this.pbListening.Value = 100;
			this.pbListening.Visible = false;
			// 
			// winsockListener
			// 
			this.winsockListener.LocalPort = 80;
			this.winsockListener.RemoteIP = "127.0.0.1";
			this.winsockListener.RemotePort = 0;
			this.winsockListener.ConnectionRequest += new Winsock_Control.Winsock.ConnectionRequestEventHandler(this.winsockListener_ConnectionRequest);
			this.winsockListener.StateChanged += new Winsock_Control.Winsock.StateChangedEventHandler(this.winsockListener_StateChanged);
			this.winsockListener.HandleError += new Winsock_Control.Winsock.HandleErrorEventHandler(this.winsockListener_HandleError);
			// 
			// winsockClient
			// 
			this.winsockClient.LocalPort = 0;
			this.winsockClient.RemoteIP = "127.0.0.1";
			this.winsockClient.RemotePort = 80;
			this.winsockClient.StateChanged += new Winsock_Control.Winsock.StateChangedEventHandler(this.winsockClient_StateChanged);
			this.winsockClient.DataArrival += new Winsock_Control.Winsock.DataArrivalEventHandler(this.winsock_DataArrival);
			this.winsockClient.HandleError += new Winsock_Control.Winsock.HandleErrorEventHandler(this.winsockClient_HandleError);
			// 
			// winsockServer
			// 
			this.winsockServer.LocalPort = 80;
			this.winsockServer.RemoteIP = "127.0.0.1";
			this.winsockServer.RemotePort = 0;
			this.winsockServer.StateChanged += new Winsock_Control.Winsock.StateChangedEventHandler(this.winsockServer_StateChanged);
			this.winsockServer.DataArrival += new Winsock_Control.Winsock.DataArrivalEventHandler(this.winsock_DataArrival);
			this.winsockServer.HandleError += new Winsock_Control.Winsock.HandleErrorEventHandler(this.winsockServer_HandleError);
			// 
			// txtIpAddress
			// 
			this.txtIpAddress.Location = new System.Drawing.Point(161, 25);
			this.txtIpAddress.Name = "txtIpAddress";
			this.txtIpAddress.Size = new System.Drawing.Size(93, 20);
			this.txtIpAddress.TabIndex = 10;
			// 
			// txtSend
			// 
			this.txtSend.Enabled = false;
			this.txtSend.Location = new System.Drawing.Point(12, 107);
			this.txtSend.Multiline = true;
			this.txtSend.Name = "txtSend";
			this.txtSend.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtSend.Size = new System.Drawing.Size(411, 37);
			this.txtSend.TabIndex = 11;
			this.txtSend.Text = "Hello";
			// 
			// txtReceive
			// 
			this.txtReceive.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.txtReceive.Enabled = false;
			this.txtReceive.Location = new System.Drawing.Point(12, 179);
			this.txtReceive.Multiline = true;
			this.txtReceive.Name = "txtReceive";
			this.txtReceive.ReadOnly = true;
			this.txtReceive.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtReceive.Size = new System.Drawing.Size(411, 90);
			this.txtReceive.TabIndex = 11;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(432, 292);
			this.Controls.Add(this.txtReceive);
			this.Controls.Add(this.txtSend);
			this.Controls.Add(this.txtIpAddress);
			this.Controls.Add(this.pbListening);
			this.Controls.Add(this.rbtnClient);
			this.Controls.Add(this.rbtnServer);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.Label1);
			this.Controls.Add(this.updownPortNumber);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.btnListen);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "Form1";
			this.Text = "Multi Port Client/Server";
			this.Load += new System.EventHandler(this.rbtnServer_CheckedChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.updownPortNumber)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Winsock Methods

		/// <summary>
		/// One button does three jobs, chosen by current state. It disconnects a connected server,
		/// stops a listening listener, or else starts listening on the spinner's port.
		/// </summary>
		private void btnListen_Click(object sender, System.EventArgs e)
		{
			if(winsockServer.GetState == Winsock_Control.WinsockStates.Connected)
			{
				winsockServer.Close();//Close the Server
			}
			else
			{
				if(winsockListener.GetState == Winsock_Control.WinsockStates.Listening)
				{
					winsockListener.Close();//Stop Listening
				}
				else
				{
					// A leftover state such as Error is closed first, so Listen always starts from
					// Closed.
					if(winsockListener.GetState != Winsock_Control.WinsockStates.Closed)
					{
						winsockListener.Close();
					}
					try
					{
						// The spinner allows 0 to 1000 and defaults to 80.
						winsockListener.LocalPort = Convert.ToInt32(this.updownPortNumber.Value);
						winsockListener.Listen();
					}
					catch(Exception myEx)
					{
						MessageBox.Show(myEx.Message);
					}
				}
			}
		}
	
		private void winsockListener_ConnectionRequest(Winsock_Control.Winsock sender, System.Net.Sockets.Socket requestID)
		{
			// Every request is handed to the one winsockServer object, and the listener keeps its
			// own state.
			winsockServer.Accept(requestID);//Accept any connection requests
		}

		private void btnConnect_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A new client is built only from Closed or Error. Any other state, such as
				// Connecting or Connected, makes the click close the client instead.
				if(winsockClient.GetState == Winsock_Control.WinsockStates.Closed || winsockClient.GetState == Winsock_Control.WinsockStates.Error)
				{
					if(winsockClient != null)
					{
						winsockClient = null;//Clear the Client
					}
					//Instantiate the winsockClient
					winsockClient = new Winsock_Control.Winsock(0);
					// The new instance lacks the designer's handlers, so they are attached here.
					// Without them, its state changes and data would never reach the form.
					winsockClient.StateChanged += new Winsock_Control.Winsock.StateChangedEventHandler(winsockClient_StateChanged);
					winsockClient.HandleError += new Winsock_Control.Winsock.HandleErrorEventHandler(winsockClient_HandleError);
					winsockClient.DataArrival += new Winsock_Control.Winsock.DataArrivalEventHandler(winsock_DataArrival);
					try
					{
						// The parsed value is discarded; the check only gates the raw text that
						// becomes RemoteIP. On failure the new, unconnected client has already
						// replaced the old one.
						IPAddress.Parse(txtIpAddress.Text);//Try to parse the ip address
					}
					catch (Exception)//If ip address is invalid message
					{
						MessageBox.Show("Please enter a valid IP Address.","Bad IP Address",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
						return;
					}
					winsockClient.RemoteIP = txtIpAddress.Text;//Set Remote Ip
					winsockClient.RemotePort = Convert.ToInt32(updownPortNumber.Value);//Set Remote Port
					winsockClient.Connect();//Attempt to connect on the RemotePort
				}
				else//Otherwise disconnect the client
				{
					winsockClient.Close();
				}
			}
			catch(Exception myEx)
			{
				MessageBox.Show(myEx.Message);
			}
		}

		private void winsockClient_StateChanged(Winsock_Control.Winsock sender, Winsock_Control.WinsockStates state)
		{
			// UpdateWinsockState re-reads the sockets itself, so the selected role, not the socket
			// that fired, decides what is shown.
			this.UpdateWinsockState();
		}

		private void winsockListener_StateChanged(Winsock_Control.Winsock sender, Winsock_Control.WinsockStates state)
		{
			this.UpdateWinsockState();
		}

		private void winsockServer_StateChanged(Winsock_Control.Winsock sender, Winsock_Control.WinsockStates state)
		{
			this.UpdateWinsockState();
		}

		private void winsockServer_HandleError(Winsock_Control.Winsock sender, string Description, string Method, string myEx)
		{
			// Only Description and Method appear in the message, prefixed with the socket's role.
			MessageBox.Show("Server \n"+Description + "\n" + Method,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		private void winsockListener_HandleError(Winsock_Control.Winsock sender, string Description, string Method, string myEx)
		{
			MessageBox.Show("Listener \n"+Description + "\n" + Method,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		private void winsockClient_HandleError(Winsock_Control.Winsock sender, string Description, string Method, string myEx)
		{
			MessageBox.Show("Client \n"+Description + "\n" + Method,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
    
		private void btnSend_Click(object sender, System.EventArgs e)
		{
			//Only send when there is text
			if(txtSend.Text.Length > 0)
			{
				// The role radio button picks the sending socket. In server mode the text goes out
				// through the accepted winsockServer, never the listener.
				if(rbtnServer.Checked)
				{
					winsockServer.Send(txtSend.Text);//Send from server
				}
				else
				{
					winsockClient.Send(txtSend.Text);//Send from client
				}
				// The box is cleared after every send, so each message is typed fresh.
				txtSend.Text = null;
			}
		}
    
		/// <summary>
		/// Both the client and the accepted server socket share this handler, and sender tells
		/// which one holds the data. The text passes through the shared ReceiveString field to the
		/// display thread, and each arrival waits until its text is shown, so the next one cannot
		/// overwrite it first.
		/// </summary>
		private void winsock_DataArrival(Winsock_Control.Winsock sender, int BytesTotal)
		{
			//Data arrived
			string str = "";
			sender.GetData(ref str); //Get the data that arrived
			ReceiveString = str;
			//Thread the threaded subroutine
			DisplayData();
		}
    
		#endregion

		#region Thread Methods

		private delegate void DisplayDataCallback(string text);
		/// <summary>
		/// The worker thread's Invoke waits for the UI thread, and Join waits for the worker. So
		/// this returns only after the text is appended, provided DataArrival is raised on a thread
		/// other than the UI thread.
		/// </summary>
		private void DisplayData()
		{
			//This invokes the SafeThread in an effort to update the textbox from another thread
			DisplayDataThread = new Thread(new ThreadStart(SafeThread));
			DisplayDataThread.Start();
			DisplayDataThread.Join();//Wait until the text is shown, before the next arrival sets ReceiveString
		}
    
		private void SafeThread()//Subroutine that runs the thread safe part
		{
			SetText(ReceiveString);
		}
    
		/// <summary>
		/// When called off the UI thread, it invokes itself there. On that second pass
		/// InvokeRequired is false and the else branch runs.
		/// </summary>
		private void SetText(string text) //Update the textbox on the thread that created it
		{
			if(this.txtReceive.InvokeRequired)
			{
				DisplayDataCallback d = new DisplayDataCallback(this.SetText);
				this.Invoke(d, new object[]{text});
			}
			else
			{
				this.txtReceive.AppendText(text + "\r\n");
				//Scroll to the newest data
				this.txtReceive.Focus(); 
				// The caret goes just before the "\r\n" appended above. For example, after "Hi" is
				// added the caret sits right after "Hi", so ScrollToCaret brings the newest line
				// into view.
				this.txtReceive.Select(this.txtReceive.TextLength - 2, 0); 
				this.txtReceive.ScrollToCaret(); 
			}
		}

		private delegate void UpdateStateCallback();
		private void UpdateWinsockState()//Called when the state has changed
		{
			// These threads are not joined. Each reads the sockets only when it reaches the UI
			// thread, so it shows the state at that moment, not at the time of the event.
			StateChangeThread = new Thread(new ThreadStart(ThreadProcSafe));
			StateChangeThread.Start();
		}
    
		private void ThreadProcSafe()//Subroutine that runs the thread safe part
		{
			this.UpdateWinsockState_OnSafeThread();
		}
    
		private void UpdateWinsockState_OnSafeThread()//Update the label on the thread that created it
		{    
			if(this.lblState.InvokeRequired)// InvokeRequired required compares the thread ID of the
				// calling thread to the thread ID of the creating thread.
				// If these threads are different, it returns true.
			{
				//Call the form's Invoke method to execute the subHandleThreadSafe
				//subroutine on the same thread that the form was created on.
				UpdateStateCallback d = new UpdateStateCallback(this.UpdateWinsockState_OnSafeThread);
				if (d != null)
				{
					// Invoke blocks this worker thread until the label and controls are updated.
					this.Invoke(d);
				}
			}
			else//We are on the safe thread
			{
				Winsock_Control.WinsockStates state;
				// In server mode a connected server outranks the listener. Once the server
				// disconnects, the label falls back to the listener's state, for example Listening
				// if it is still listening.
				if(rbtnServer.Checked)//For Server
				{
					if(winsockServer.GetState == Winsock_Control.WinsockStates.Connected)
					{
						state = Winsock_Control.WinsockStates.Connected;
					}
					else
					{
						state = winsockListener.GetState;
					}
				}
				else//For Client
				{
					state = winsockClient.GetState;
				}

				SetUserInterface(state);//Display the New State
			}
		}
    
		/// <summary>
		/// Connecting and Closing change only the label. Error matches Closed but keeps the button
		/// captions.
		/// </summary>
		private void SetUserInterface(Winsock_Control.WinsockStates state)
		{
			switch (state)
			{
				case Winsock_Control.WinsockStates.Closed:
					btnSend.Enabled = false;
					txtSend.Enabled = false;
					txtReceive.Enabled = false;
					pbListening.Visible = false;
					updownPortNumber.Enabled = true;
					txtIpAddress.Enabled = true;
					btnListen.Text = "Listen";
					btnConnect.Text = "Connect";
					break;
				case Winsock_Control.WinsockStates.Listening:
					pbListening.Visible = true;
					btnSend.Enabled = false;
					txtSend.Enabled = false;
					txtReceive.Enabled = false;
					updownPortNumber.Enabled = false;
					txtIpAddress.Enabled = false;
					btnListen.Text = "Stop Listening";
					break;
				case Winsock_Control.WinsockStates.Connected:
					pbListening.Visible = false;
					btnSend.Enabled = true;
					txtSend.Enabled = true;
					txtReceive.Enabled = true;
					updownPortNumber.Enabled = false;
					txtIpAddress.Enabled = false;
					// Only the button of the current role becomes "Disconnect"; the other keeps
					// its caption.
					if(rbtnServer.Checked)
					{
						btnListen.Text = "Disconnect";
					}
					else
					{
						btnConnect.Text = "Disconnect";
					}
					break;
				case Winsock_Control.WinsockStates.Error:
					btnSend.Enabled = false;
					txtSend.Enabled = false;
					txtReceive.Enabled = false;
					pbListening.Visible = false;
					updownPortNumber.Enabled = true;
					txtIpAddress.Enabled = true;
					break;
				case Winsock_Control.WinsockStates.Connecting:
				case Winsock_Control.WinsockStates.Closing:
					break;
				default:
					break;
			}
			// The label shows the enum member's name, such as "Connected".
			lblState.Text = System.Enum.GetName(typeof(Winsock_Control.WinsockStates),state);
		}

		#endregion

		#region Form Events

		/// <summary>
		/// This runs on Load and whenever rbtnServer is checked or unchecked. Because the two radio
		/// buttons share a group, selecting Client also lands here with rbtnServer unchecked.
		/// </summary>
		private void rbtnServer_CheckedChanged(object sender, System.EventArgs e)
		{
			CloseSockets();//Close the sockets
			
			if(rbtnServer.Checked)//When the server or client option is changed
			{					//configure the controls
				//server
				btnListen.Enabled = true;
				btnConnect.Enabled = false;
				// In server mode the address is only displayed. Client mode clears it so the user
				// can type the remote address.
				txtIpAddress.ReadOnly = true;
				try
				{
					// Only the first network interface is examined, and the first IPv4 unicast
					// address on it is shown. With no interfaces, indexing [0] throws and the
					// catch falls back to 127.0.0.1. If that interface has no IPv4 address, the
					// text is left unchanged.
					for(int i = 0;i < NetworkInterface.GetAllNetworkInterfaces()[0].GetIPProperties().UnicastAddresses.Count;i++)
					{
						if(System.Net.Sockets.AddressFamily.InterNetwork == NetworkInterface.GetAllNetworkInterfaces()[0].GetIPProperties().UnicastAddresses[i].Address.AddressFamily)
						{
							txtIpAddress.Text = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPProperties().UnicastAddresses[i].Address.ToString();
							break;
						}
					}
				}
				catch(Exception)
				{
					//Get the ip address of the machine from the network interface
					//show a messagebox error incase no network cards are available
					MessageBox.Show("No active network adapter available. Try plugging in a network cable.","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
					txtIpAddress.Text = "127.0.0.1";
				}
			}
			else
			{						//client
				btnListen.Enabled = false;
				btnConnect.Enabled = true;
				txtIpAddress.ReadOnly = false;
				txtIpAddress.Text = null;
			}
		}
		//Close any open sockets
		private void CloseSockets()
		{
			if(winsockListener.GetState != Winsock_Control.WinsockStates.Closed)
			{
				winsockListener.Close();
			}
			if(winsockServer.GetState != Winsock_Control.WinsockStates.Closed)
			{
				winsockServer.Close();
			}
			if(winsockClient.GetState != Winsock_Control.WinsockStates.Closed)
			{
				winsockClient.Close();
			}
		}
        
		private void Form1_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Closing the sockets here lets them shut down while the form still exists.
			CloseSockets();//Close any open sockets
		}

		#endregion
	}
}
