/*
 * Drives the whole program from xUnit. Start runs the assembly's entry point on an STA thread and
 * waits until Form1 exists with Timer1 running. Base launches the Python process, whose stdout
 * lines report the port it created and its state, and Ready chains both until GroupBox3 shows.
 * Every control read goes through On, on the UI thread, and Until polls such checks for up to 20
 * s. Box finds the extra open form, reads its text and closes it so the program can go on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PLoader.My.Resources;
using Xunit;

namespace PLoader.Tests
{
	// Each test runs the program's Main on a UI thread of its own, as a user starts it; where a
	// device is needed, the base-station stand-in (stubs/base.py) makes the new serial port appear.
	public class UpgraderTest : IDisposable
	{
		/// <summary>
		/// Label4 text expected once the base is ready; after a failed upgrade the label must
		/// return to it.
		/// </summary>
		const string ready = "Base ready for Logger upgrade. Please reset logger with magnet and press UPGRADE button";
		/// <summary>
		/// Temp file the process writes received pages to via --out; the upgrade test compares it
		/// byte for byte and Dispose deletes it.
		/// </summary>
		readonly string pages = Path.GetTempFileName();
		Thread ui;
		Form1 form;
		Process stand_in;

		[Fact]
		public void Start_loads_the_firmware_image_into_pages()
		{
			Start();
			// The placeholder image is 3000 bytes, the last not 0xFF: Round(2998 / 256) + 1 = 13 pages.
			Assert.Equal(13, Module1.ilosc_stron);
			Assert.Equal(13, On(() => form.ProgressBar1.Maximum));
			Assert.Equal(Resources.main, Module1.bajty.Take(3000));
			// The 13 * 256 - 3000 = 328 bytes after the image, up to the end of the last page,
			// must all be 0xFF padding.
			Assert.All(Module1.bajty.Skip(3000).Take(13 * 256 - 3000), b => Assert.Equal(0xFF, b));
			// Every port present at start must already be listed in porty_niebazowe.
			Assert.All(SerialPort.GetPortNames(), p => Assert.Contains(p, Module1.porty_niebazowe));
			Assert.Equal(Tuple.Create("Please connect base to PC !!!", Color.Red), On(() => Tuple.Create(form.Label4.Text, form.Label4.ForeColor)));
		}

		[Fact]
		public void A_new_port_is_opened_at_38400_8N1()
		{
			Start();
			string port = Base();
			string label = null;
			// The label is read in the same UI call that sees Timer2 enabled, so text and state
			// belong together.
			Until(() => (label = On(() => form.Timer2.Enabled ? form.Label4.Text : null)) != null);
			Assert.Equal("Connected, waiting for Base will be started...", label);
			SerialPort rs = Module1.rs_port_new;
			Assert.True(rs.IsOpen);
			Assert.Equal(new object[] { port, 38400, 8, Parity.None, StopBits.One }, new object[] { rs.PortName, rs.BaudRate, rs.DataBits, rs.Parity, rs.StopBits });
		}

		[Fact]
		public void A_new_port_that_cannot_be_opened_closes_the_window()
		{
			Start();
			// Picks the first free ttyUSB name; the symlink to a missing target gives a port name
			// that cannot be opened.
			string link = Enumerable.Range(0, 100).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
			Process.Start("ln", "-s /nonexistent " + link).WaitForExit();
			try
			{
				Assert.Equal("Serial port not accesible!", Box().Item1);
				// After the box closes, Main must return, so the UI thread ends within 10 s.
				Assert.True(ui.Join(10000), "the window stays open");
			}
			finally
			{
				File.Delete(link);
			}
		}

		[Fact]
		public void The_bases_question_mark_is_answered_and_UPGRADE_shows()
		{
			Ready();
			Assert.Equal(ready, On(() => form.Label4.Text));
			Assert.True(On(() => form.Button7.Visible));
		}

		[Fact]
		public void UPGRADE_sends_every_page_to_the_logger()
		{
			Ready();
			form.BeginInvoke((Action)form.Button7.PerformClick);
			Assert.Equal(Tuple.Create("Success ! Switch the logger off with magnet and reset next logger and press UPGRADE.", Color.Green), Box());
			Until(() => On(() => form.Button7.Visible));
			// ilosc_stron + 1 pages of 256 bytes are expected; with 13 pages that is 14 * 256 =
			// 3584 bytes.
			Assert.Equal(Module1.bajty.Take((Module1.ilosc_stron + 1) * 256), File.ReadAllBytes(pages));
		}

		[Fact]
		public void A_silent_logger_gets_five_attempts_then_the_problem_box()
		{
			Ready("--silent");
			form.BeginInvoke((Action)form.Button7.PerformClick);
			Assert.Equal(Tuple.Create("Problem - reset the logger with magnet and press UPGRADE again !", Color.Red), Box());
			Until(() => On(() => form.Button7.Visible));
			Assert.Equal(Tuple.Create(ready, 0), On(() => Tuple.Create(form.Label4.Text, form.ProgressBar1.Value)));
			Stop();
			// With --silent the process prints one line per page request; five "page 0" lines mean
			// page 0 was tried five times and no later page. Killing it first lets ReadToEnd reach
			// end of stream.
			Assert.Equal(Enumerable.Repeat("page 0", 5), stand_in.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}

		void Start()
		{
			// Windows Forms needs an STA thread; invoking the entry point runs Main as a normal
			// start would.
			ui = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Until(() => (form = Application.OpenForms.OfType<Form1>().FirstOrDefault()) != null && On(() => form.Timer1.Enabled));
		}

		// Starts the stand-in and returns the port it made.
		string Base(string options = "")
		{
			// Resolved from the test output directory, four levels up.
			string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/base.py");
			stand_in = Process.Start(new ProcessStartInfo("python3", $"{script} --out {pages} {options}") { UseShellExecute = false, RedirectStandardOutput = true });
			// The first line printed is the name of the new port.
			return Line();
		}

		void Ready(string options = "")
		{
			Start();
			Base(options);
			Assert.Equal("ready", Line());
			Until(() => On(() => form.GroupBox3.Visible));
		}

		string Line()
		{
			Task<string> line = stand_in.StandardOutput.ReadLineAsync();
			// A 20 s limit makes a silent process fail the test instead of hanging it.
			Assert.True(line.Wait(20000), "the stand-in said nothing");
			return line.Result;
		}

		// Waits for the program's message box, closes it and returns its text with the colour the
		// window had while it was open.
		Tuple<string, Color> Box()
		{
			Form box = null;
			Until(() => (box = On(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form))) != null);
			// The text comes from the box's private msgbox_text field and must be read before
			// Close.
			string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			Color color = On(() => form.BackColor);
			box.Invoke((Action)box.Close);
			return Tuple.Create(text, color);
		}

		/// <summary>
		/// Runs f on the form's UI thread and waits for its result, as controls may only be touched
		/// there.
		/// </summary>
		T On<T>(Func<T> f) => (T)form.Invoke(f);

		static void Until(Func<bool> done)
		{
			// 400 tries 50 ms apart allow about 20 s before TimeoutException.
			for (int i = 0; i < 400; i++, Thread.Sleep(50))
			{
				try
				{
					// An InvalidOperationException, such as Invoke before the window handle
					// exists, counts as not yet done.
					if (done())
						return;
				}
				catch (InvalidOperationException) { }
			}
			throw new TimeoutException();
		}

		void Stop()
		{
			// Sends SIGTERM through the kill command, then waits until the process has exited.
			Process.Start("kill", stand_in.Id.ToString()).WaitForExit();
			stand_in.WaitForExit();
		}

		public void Dispose()
		{
			if (ui.IsAlive)
			{
				form.Invoke((Action)form.Close);
				ui.Join(10000);
			}
			// rs_port_new is static state on Module1, so it is closed here for the next test.
			Module1.rs_port_new.Close();
			if (stand_in != null && !stand_in.HasExited)
				Stop();
			File.Delete(pages);
		}
	}
}
