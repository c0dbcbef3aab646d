/*
 * Runs a Windows Forms tool that waits for a new serial port to appear, talks to the device on it,
 * and sends a firmware image to it in 256-byte pages. On load the form copies the embedded image
 * into Module1.bajty and records the serial port names already present. Timer1 then polls once a
 * second for a port that was not there at start-up, opens it through connect() and starts Timer2.
 * Timer2 waits for a "?" byte, answers with "@" and shows the upgrade group box. The UPGRADE
 * button then drives wyslij_program, which sends each page with retries and updates the progress
 * bar through shared Module1 state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using PLoader.My;
using PLoader.My.Resources;

namespace PLoader
{
	[DesignerGenerated()]
	public class Form1 : Form
	{

		[DebuggerNonUserCode()]
		public Form1()
		{
			Load += Form1_Load;
			__ENCAddToList(this);
			InitializeComponent();
		}

		/// <summary>
		/// Weak references to every Form1 created, added from the constructor; being weak, they do
		/// not keep closed forms alive.
		/// </summary>
		static private List<WeakReference> __ENCList = new List<WeakReference>();
		[DebuggerNonUserCode()]
		static private void __ENCAddToList(object value)
		{
			List<WeakReference> list = __ENCList;
			lock (list) {
				// When the list is full, dead entries are squeezed out before adding, so the list
				// does not grow without bound. For example, with capacity 4 and entries [alive,
				// dead, alive, dead], the two live ones move to slots 0 and 1, the rest are
				// removed, and capacity drops to 2.
				if (__ENCList.Count == __ENCList.Capacity) {
					// Compact the list when it's full.				
					int i2 = 0;
					int loopTo = __ENCList.Count - 1;
					for (int i = 0; i <= loopTo; i++) {
						if (__ENCList[i].IsAlive) {
							if (i != i2)
								__ENCList[i2] = __ENCList[i];
							i2 += 1;
						}
					}
					__ENCList.RemoveRange(i2, __ENCList.Count - i2);
					__ENCList.Capacity = __ENCList.Count;
				}
				__ENCList.Add(new WeakReference(RuntimeHelpers.GetObjectValue(value)));
			}
		}

		// Component overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The designer container owns both timers, so disposing it also stops and releases
				// them.
				if (disposing && components != null)
					components.Dispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		// Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		[AccessedThroughProperty("Label4")]
		private Label _Label4;
		[AccessedThroughProperty("ProgressBar1")]
		private ProgressBar _ProgressBar1;
		[AccessedThroughProperty("Label5")]
		private Label _Label5;
		[AccessedThroughProperty("Label6")]
		private Label _Label6;
		[AccessedThroughProperty("GroupBox3")]
		private GroupBox _GroupBox3;
		[AccessedThroughProperty("Button7")]
		private Button _Button7;
		[AccessedThroughProperty("cbbCOMPorts")]
		private ComboBox _cbbCOMPorts;
		[AccessedThroughProperty("Timer1")]
		private Timer _Timer1;
		[AccessedThroughProperty("Timer2")]
		private Timer _Timer2;
		[AccessedThroughProperty("Label1")]
		private Label _Label1;
		[AccessedThroughProperty("Label2")]
		private Label _Label2;
		[AccessedThroughProperty("Label3")]
		private Label _Label3;
		[AccessedThroughProperty("Label10")]
		private Label _Label10;
		[AccessedThroughProperty("Label11")]
		private Label _Label11;
		[AccessedThroughProperty("Label12")]
		private Label _Label12;
		[AccessedThroughProperty("Label7")]
		private Label _Label7;

		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new Container();
			Label4 = new Label();
			ProgressBar1 = new ProgressBar();
			Label5 = new Label();
			Label6 = new Label();
			GroupBox3 = new GroupBox();
			Button7 = new Button();
			cbbCOMPorts = new ComboBox();
			Timer1 = new Timer(components);
			Timer2 = new Timer(components);
			Label1 = new Label();
			Label2 = new Label();
			Label3 = new Label();
			Label10 = new Label();
			Label11 = new Label();
			Label12 = new Label();
			Label7 = new Label();
			GroupBox3.SuspendLayout();
			SuspendLayout();
			// 
			// Label4
			// 
			Label4.AutoSize = true;
			Label4.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 238);
			Label4.Location = new Point(15, 66);
			Label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label4.Name = "Label4";
			Label4.Size = new Size(102, 33);
			Label4.TabIndex = 5;
			Label4.Text = "Label4";
			// 
			// ProgressBar1
			// 
			ProgressBar1.Location = new Point(9, 165);
			ProgressBar1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			ProgressBar1.Name = "ProgressBar1";
			ProgressBar1.Size = new Size(909, 35);
			ProgressBar1.TabIndex = 6;
			// 
			// Label5
			// 
			Label5.AutoSize = true;
			Label5.Location = new Point(438, 691);
			Label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label5.Name = "Label5";
			Label5.Size = new Size(0, 20);
			Label5.TabIndex = 7;
			// 
			// Label6
			// 
			Label6.AutoSize = true;
			Label6.Location = new Point(9, 121);
			Label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label6.Name = "Label6";
			Label6.Size = new Size(92, 29);
			Label6.TabIndex = 8;
			Label6.Text = "Label6";
			// 
			// GroupBox3
			// 
			GroupBox3.Controls.Add(Button7);
			GroupBox3.Controls.Add(ProgressBar1);
			GroupBox3.Controls.Add(Label6);
			GroupBox3.Font = new Font("Microsoft Sans Serif", 12.0F, FontStyle.Bold, GraphicsUnit.Point, 238);
			GroupBox3.Location = new Point(21, 104);
			GroupBox3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			GroupBox3.Name = "GroupBox3";
			GroupBox3.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
			GroupBox3.Size = new Size(935, 218);
			GroupBox3.TabIndex = 16;
			GroupBox3.TabStop = false;
			GroupBox3.Text = "Upgrade state";
			GroupBox3.Visible = false;
			// 
			// Button7
			// 
			Button7.Location = new Point(277, 69);
			Button7.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			Button7.Name = "Button7";
			Button7.Size = new Size(354, 48);
			Button7.TabIndex = 13;
			Button7.Text = "UPGRADE";
			Button7.UseVisualStyleBackColor = true;
			// 
			// cbbCOMPorts
			// 
			cbbCOMPorts.FormattingEnabled = true;
			cbbCOMPorts.Location = new Point(632, 601);
			cbbCOMPorts.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			cbbCOMPorts.Name = "cbbCOMPorts";
			cbbCOMPorts.Size = new Size(264, 28);
			cbbCOMPorts.TabIndex = 19;
			cbbCOMPorts.Text = "Select serial port";
			cbbCOMPorts.Visible = false;
			// 
			// Timer1
			// 
			Timer1.Interval = 1000;
			// 
			// Timer2
			// 
			Timer2.Interval = 1000;
			// 
			// Label1
			// 
			Label1.AutoSize = true;
			Label1.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label1.Location = new Point(13, 9);
			Label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label1.Name = "Label1";
			Label1.Size = new Size(542, 37);
			Label1.TabIndex = 20;
			Label1.Text = "EP32 \"O\" 2021.03.29  (Auto TDR) ";
			// 
			// Label2
			// 
			Label2.AutoSize = true;
			Label2.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label2.Location = new Point(756, 46);
			Label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label2.Name = "Label2";
			Label2.Size = new Size(250, 37);
			Label2.TabIndex = 26;
			Label2.Text = "RADIO: WHITE";
			// 
			// Label3
			// 
			Label3.AutoSize = true;
			Label3.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label3.Location = new Point(1308, -1);
			Label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label3.Name = "Label3";
			Label3.Size = new Size(86, 37);
			Label3.TabIndex = 27;
			Label3.Text = "RED";
			Label3.Visible = false;
			// 
			// Label10
			// 
			Label10.AutoSize = true;
			Label10.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label10.Location = new Point(1356, -1);
			Label10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label10.Name = "Label10";
			Label10.Size = new Size(135, 37);
			Label10.TabIndex = 28;
			Label10.Text = "GREEN";
			Label10.Visible = false;
			// 
			// Label11
			// 
			Label11.AutoSize = true;
			Label11.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label11.Location = new Point(1426, -1);
			Label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label11.Name = "Label11";
			Label11.Size = new Size(104, 37);
			Label11.TabIndex = 29;
			Label11.Text = "BLUE";
			Label11.Visible = false;
			// 
			// Label12
			// 
			Label12.AutoSize = true;
			Label12.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label12.Location = new Point(1461, -1);
			Label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label12.Name = "Label12";
			Label12.Size = new Size(158, 37);
			Label12.TabIndex = 30;
			Label12.Text = "YELLOW";
			Label12.Visible = false;
			// 
			// Label7
			// 
			Label7.AutoSize = true;
			Label7.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 238);
			Label7.Location = new Point(551, 46);
			Label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			Label7.Name = "Label7";
			Label7.Size = new Size(186, 37);
			Label7.TabIndex = 33;
			Label7.Text = " With Solar";
			// 
			// Form1
			// 
			AutoScaleDimensions = new SizeF(9.0F, 20.0F);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.Ivory;
			ClientSize = new Size(1042, 346);
			Controls.Add(Label7);
			Controls.Add(Label12);
			Controls.Add(Label11);
			Controls.Add(Label10);
			Controls.Add(Label3);
			Controls.Add(Label2);
			Controls.Add(Label1);
			Controls.Add(cbbCOMPorts);
			Controls.Add(GroupBox3);
			Controls.Add(Label5);
			Controls.Add(Label4);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "Form1";
			Text = "Logger Upgrader  ";
			GroupBox3.ResumeLayout(false);
			GroupBox3.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
		internal virtual Label Label4
		{
			[DebuggerNonUserCode()]
			get { return _Label4; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label4 = value; }
		}
		internal virtual ProgressBar ProgressBar1
		{
			[DebuggerNonUserCode()]
			get { return _ProgressBar1; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _ProgressBar1 = value; }
		}
		internal virtual Label Label5
		{
			[DebuggerNonUserCode()]
			get { return _Label5; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label5 = value; }
		}
		internal virtual Label Label6
		{
			[DebuggerNonUserCode()]
			get { return _Label6; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label6 = value; }
		}
		internal virtual GroupBox GroupBox3
		{
			[DebuggerNonUserCode()]
			get { return _GroupBox3; }
			// Synchronized locks on the form instance while the handler is moved. The same setter
			// pattern appears on Button7 and both timers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set {
				// The Enter handler is detached from the old group box before it is attached to
				// the new one, so reassigning the property never leaves a handler on both boxes or
				// wires it twice.
				EventHandler handler = GroupBox3_Enter;
				if (_GroupBox3 != null) {
					_GroupBox3.Enter -= handler;
				}

				_GroupBox3 = value;
				if (_GroupBox3 != null) {
					_GroupBox3.Enter += handler;
				}
			}
		}
		internal virtual Button Button7
		{
			[DebuggerNonUserCode()]
			get { return _Button7; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set {
				EventHandler handler = Button7_Click;
				if (_Button7 != null) {
					_Button7.Click -= handler;
				}

				_Button7 = value;
				if (_Button7 != null) {
					_Button7.Click += handler;
				}
			}
		}
		internal virtual ComboBox cbbCOMPorts
		{
			[DebuggerNonUserCode()]
			get { return _cbbCOMPorts; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _cbbCOMPorts = value; }
		}
		internal virtual Timer Timer1
		{
			[DebuggerNonUserCode()]
			get { return _Timer1; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set {
				EventHandler handler = Timer1_Tick;
				if (_Timer1 != null) {
					_Timer1.Tick -= handler;
				}

				_Timer1 = value;
				if (_Timer1 != null) {
					_Timer1.Tick += handler;
				}
			}
		}
		internal virtual Timer Timer2
		{
			[DebuggerNonUserCode()]
			get { return _Timer2; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set {
				EventHandler handler = Timer2_Tick;
				if (_Timer2 != null) {
					_Timer2.Tick -= handler;
				}

				_Timer2 = value;
				if (_Timer2 != null) {
					_Timer2.Tick += handler;
				}
			}
		}
		internal virtual Label Label1
		{
			[DebuggerNonUserCode()]
			get { return _Label1; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label1 = value; }
		}
		internal virtual Label Label2
		{
			[DebuggerNonUserCode()]
			get { return _Label2; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label2 = value; }
		}
		internal virtual Label Label3
		{
			[DebuggerNonUserCode()]
			get { return _Label3; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label3 = value; }
		}
		internal virtual Label Label10
		{
			[DebuggerNonUserCode()]
			get { return _Label10; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label10 = value; }
		}
		internal virtual Label Label11
		{
			[DebuggerNonUserCode()]
			get { return _Label11; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label11 = value; }
		}
		internal virtual Label Label12
		{
			[DebuggerNonUserCode()]
			get { return _Label12; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label12 = value; }
		}
		internal virtual Label Label7
		{
			[DebuggerNonUserCode()]
			get { return _Label7; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode()]
			set { _Label7 = value; }
		}

		private void connect()
		{
			// A port left open from an earlier call is closed first, because the name and line
			// settings are applied to the same shared SerialPort object.
			if (Module1.rs_port_new.IsOpen)
				Module1.rs_port_new.Close();
			try
			{
				// The line is 38400 baud, 8 data bits, no parity, one stop bit, ASCII text, on the
				// port name chosen by Timer1_Tick.
				Module1.rs_port_new.ReadBufferSize = 10000;
				Module1.rs_port_new.PortName = Module1.nazwa_portu_com;
				Module1.rs_port_new.BaudRate = 38400;
				Module1.rs_port_new.Parity = Parity.None;
				Module1.rs_port_new.DataBits = 8;
				Module1.rs_port_new.StopBits = StopBits.One;
				Module1.rs_port_new.Encoding = System.Text.Encoding.ASCII;
				try
				{
					Module1.rs_port_new.Open();
				}
				catch (Exception ex)
				{
					// catch any serial port couldnt be opened
					ProjectData.SetProjectError(ex);
					// If the port cannot be opened, a message is shown and the whole form is
					// closed, which ends the upgrade session.
					Interaction.MsgBox("Serial port not accesible!", MsgBoxStyle.OkOnly);
					Close();
					ProjectData.ClearProjectError();
				}
			}
			catch (Exception ex1)
			{
				ProjectData.SetProjectError(ex1);
				Interaction.MsgBox(ex1.ToString(), MsgBoxStyle.OkOnly);
				ProjectData.ClearProjectError();
			}
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			BackColor = Color.White;
			wczytaj_plik();
			Label6.Text = "";
			Label4.Text = "";
			// Every port present at start-up goes into the combo box and is appended to
			// porty_niebazowe. Timer1_Tick later treats those names as ports that are not the
			// device.
			int loopTo = checked(MyProject.Computer.Ports.SerialPortNames.Count - 1);
			for (int i = 0; i <= loopTo; i++)
			{
				cbbCOMPorts.Items.Add(MyProject.Computer.Ports.SerialPortNames[i]);
				Module1.porty_niebazowe = Module1.porty_niebazowe + MyProject.Computer.Ports.SerialPortNames[i];
			}
			Label4.Text = "Please connect base to PC !!!";
			Label4.ForeColor = Color.Red;
			// Timer1 ticks every 1000 ms and watches for a newly attached port.
			Timer1.Enabled = true;
		}

		private void wczytaj_plik()
		{
			int i = 0;
			Refresh();
			int j = 0;

			try
			{
				i = 0;
				// Copies the embedded image byte by byte. It stops at index 128000 or at the first
				// out-of-range index, and that exception is caught and ignored below.
				// wersja_urzadzenia ends up as the last byte that is not 255, and j as that byte's
				// index minus one.
				do
				{
					Module1.bajty[i] = Resources.main[i];
					if (Module1.bajty[i] != 255)
					{
						j = i;
						Module1.wersja_urzadzenia = Module1.bajty[j];
						j = checked(j - 1);
					}
					i = checked(i + 1);
				}
				while (i <= 128000);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
			// The page count is worked out from j. For example, if the last byte that is not 255
			// is at index 1000, then j is 999, 999/256 rounds to 4, and adding 1 gives 5 pages.
			// Positions from where the copy stopped up to 5*256 are then filled with 255.
			Module1.ilosc_stron = checked((int)Math.Round(j / 256d) + 1);
			j = checked(256 * Module1.ilosc_stron);
			if (j > i)
				for (int k = i; k < j; k++)
					Module1.bajty[k] = 255;
			ProgressBar1.Maximum = Module1.ilosc_stron;
			ProgressBar1.Value = 0;
		}

		private void zaladoj_strone_do_bufora(int nr)
		{
			// Page nr covers bajty[nr*256] to bajty[nr*256+255]. For example, page 3 copies
			// indices 768 to 1023 into the 256-byte send buffer.
			int i = checked(nr * 256);
			int j = 0;
			do
			{
				Module1.wysylana_zawartosc_strony[j] = Module1.bajty[i];
				i = checked(i + 1);
				j = checked(j + 1);
			}
			while (j <= 255);
		}

		private void wyslij_program()
		{
			int i;
			// Pages are sent for i from 0 through ilosc_stron inclusive. Each page is loaded into
			// the send buffer just before it is transmitted.
			for (i = 0; i <= Module1.ilosc_stron; i++)
			{
				zaladoj_strone_do_bufora(i);
				int proba = 1;
				do
				{
					// The response flag is cleared before each attempt, so only a reply picked up
					// by odbierz_ramke after this send counts. The pause of czas_delaya_rsa gives
					// the device time to answer.
					Module1.jest_odpowiedz = false;
					Module1.rs.wyslij_strone(checked((short)i));
					System.Threading.Thread.Sleep(Module1.czas_delaya_rsa);
					Module1.rs.odbierz_ramke();
					if (Module1.jest_odpowiedz)
					{
						break;
					}
					// Each page gets at most five attempts; proba reaches 6 only when all five fail,
					// which is what the check after the loop tests.
					proba = checked(proba + 1);
				}
				while (proba <= 5);
				if (proba > 5)
				{
					// On repeated failure the form turns red for the message box, then resets its
					// labels and progress bar and shows the button again, so the user can restart
					// from page 0.
					BackColor = Color.Red;
					Interaction.MsgBox("Problem - reset the logger with magnet and press UPGRADE again !", MsgBoxStyle.OkOnly);
					Button7.Visible = true;
					Label4.Text = "Base ready for Logger upgrade. Please reset logger with magnet and press UPGRADE button";
					BackColor = Color.White;
					Label6.Text = "";
					ProgressBar1.Value = 0;
					return;
				}
				Label6.Text = "Sending: " + Conversions.ToString(i);
				ProgressBar1.Value = i;
				Refresh();
			}
			// i only reaches ilosc_stron + 1 when the for loop finished without the early return,
			// meaning every page was acknowledged.
			if (i == checked(Module1.ilosc_stron + 1))
			{
				BackColor = Color.Green;
				Interaction.MsgBox("Success ! Switch the logger off with magnet and reset next logger and press UPGRADE.", MsgBoxStyle.OkOnly);
				Label4.Text = "Base ready for Logger upgrade. Please reset logger with magnet and press UPGRADE button";
				Label6.Text = "Sending: ";
				ProgressBar1.Value = 0;
				Button7.Visible = true;
				BackColor = Color.White;
			}
		}

		private void automatyczne_prgramowanie()
		{
			// The target address is set to 1 before any page is sent.
			Module1.rs.adres = 1;
			wyslij_program();
		}

		private void Button7_Click(object sender, EventArgs e)
		{
			BackColor = Color.White;
			// The button is hidden while sending and shown again by wyslij_program on both success
			// and failure. This prevents a second upgrade from starting while one is running.
			Button7.Visible = false;
			Label4.Text = "Upgrading in progress, be patient...";
			automatyczne_prgramowanie();
		}

		private void Timer1_Tick(object sender, EventArgs e)
		{
			int loopTo = checked(MyProject.Computer.Ports.SerialPortNames.Count - 1);
			for (int i = 0; i <= loopTo; i++)
			{
				// A port is skipped when its name appears anywhere in the string of start-up port
				// names. The first port not found there is taken as the device.
				if (Module1.porty_niebazowe.Contains(MyProject.Computer.Ports.SerialPortNames[i]))
					continue;
				// Timer1 is stopped before connecting, so only one port is picked and connect()
				// runs once.
				Timer1.Enabled = false;
				Label4.ForeColor = Color.Black;
				Label4.Text = "Connected, waiting for Base will be started...";
				ProgressBar1.Visible = true;
				Refresh();
				Module1.nazwa_portu_com = MyProject.Computer.Ports.SerialPortNames[i];
				connect();
				Timer2.Enabled = true;
				break;
			}
		}

		private void Timer2_Tick(object sender, EventArgs e)
		{
			byte[] buf, odebrane;
			int i;
			// Reads every byte waiting on the port into an array one slot larger than the count.
			// The scan of indices 0 to 2000 ends early when the index passes the array end, and
			// the exception is caught below.
			int j = Module1.rs_port_new.BytesToRead;
			odebrane = new byte[checked(j + 1)];
			Module1.rs_port_new.Read(odebrane, 0, j);
			buf = new byte[3];
			try
			{
				i = 0;
				do
				{
					// Each "?" in the received bytes stops Timer2, sends a single "@" byte back,
					// and shows the upgrade controls. If several "?" bytes arrive in one read, one
					// "@" is sent for each.
					if (odebrane[i] == Strings.Asc("?"))
					{
						Timer2.Enabled = false;
						Label4.Text = "Base ready for Logger upgrade. Please reset logger with magnet and press UPGRADE button";
						buf[0] = (byte)Strings.Asc("@");
						Module1.rs_port_new.Write(buf, 0, 1);
						GroupBox3.Visible = true;
					}
					i = checked(i + 1);
				}
				while (i <= 2000);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
		}

		private void GroupBox3_Enter(object sender, EventArgs e)
		{
		}
	}
}
