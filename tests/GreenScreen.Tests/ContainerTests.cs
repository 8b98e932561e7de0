/*
 * Exercises the GreenScreen tray form end to end: each test seeds or clears the per-user registry,
 * creates and shows a Container, then drives its private handlers, controls and timer tick through
 * reflection. Assertions read back what the form stored under the settings and Run keys, the state
 * of its controls and preview picture, and the lines in the file named by USER32_LOG, taken as the
 * record of native calls. Parallel runs are disabled because every test shares HKCU, the cursor
 * position and that variable. Start disposes any earlier form, and Dispose releases the last one
 * and deletes the log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Standby;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GreenScreen.Tests
{
	/// <summary>
	/// Drives the real Standby.Container as Main creates it; each test sets up the HKCU state it
	/// needs. Run with its own HOME, so Mono's registry is the test's alone.
	/// </summary>
	public class ContainerTests : IDisposable
	{
		const string SettingsPath = @"Software\MellaTor\GreenScreen";
		const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
		/// <summary>
		/// A fresh temp file for each test instance, so Logged sees only this test's calls.
		/// </summary>
		readonly string log = Path.GetTempFileName();
		Container form;

		public ContainerTests()
		{
			// Passing false makes a missing tree no error, so the first test in a clean HOME also
			// works.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\MellaTor", false);
			Registry.CurrentUser.DeleteSubKeyTree(RunPath, false);
			// Keeps the Run key's parent in place while Run itself stays absent, so RunValue
			// starts at null.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion").Close();
			Environment.SetEnvironmentVariable("USER32_LOG", log);
		}

		public void Dispose()
		{
			// Null when a test never called Start.
			if (form != null)
				form.Dispose();
			File.Delete(log);
		}

		/// <summary>Stores the settings a later run finds.</summary>
		static void Store(int sensitivity, int powerMode, bool enabled, bool upperLeft, bool upperRight)
		{
			// Writes all seven values the first-run test checks; SetValue stores each bool as the
			// string "True" or "False", the form the asserts compare against.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsPath))
			{
				key.SetValue("Sensitivity", sensitivity);
				key.SetValue("PowerMode", powerMode);
				key.SetValue("Enabled", enabled);
				key.SetValue("UpperLeft", upperLeft);
				key.SetValue("UpperRight", upperRight);
				key.SetValue("LowerLeft", false);
				key.SetValue("LowerRight", false);
			}
		}

		/// <summary>
		/// Throws NullReferenceException if the settings key is absent, because key is then null.
		/// </summary>
		static object Stored(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsPath))
				return key.GetValue(name);
		}

		/// <summary>
		/// Unlike Stored, a missing Run key yields null, which is how tests check that autostart is
		/// off.
		/// </summary>
		static object RunValue()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunPath))
				return key == null ? null : key.GetValue("GreenScreen");
		}

		/// <summary>Creates and shows the form as Main does, which raises Load.</summary>
		void Start()
		{
			// Keeps only one live Container when a test starts several, as the mapping loop does.
			if (form != null)
				form.Dispose();
			form = new Container();
			form.Show();
		}

		/// <summary>
		/// A misspelled name makes GetField return null, so the call fails with
		/// NullReferenceException rather than a clear message.
		/// </summary>
		T Get<T>(string name)
		{
			return (T)typeof(Container).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>
		/// Used to set lockWorkstation directly, since the first-run test shows its checkbox
		/// disabled.
		/// </summary>
		void Set(string name, object value)
		{
			typeof(Container).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
		}

		/// <summary>
		/// Arguments must match the handler's parameters in count and order; exceptions thrown
		/// inside it arrive wrapped in TargetInvocationException.
		/// </summary>
		void Call(string name, params object[] args)
		{
			typeof(Container).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		/// <summary>
		/// Follows the designer naming convention and passes the form, not the control, as sender.
		/// </summary>
		void Click(string control)
		{
			Call(control + "_Click", form, EventArgs.Empty);
		}

		void LeftClickTray()
		{
			Call("trayIcon_MouseDown", form, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
		}

		void Tick()
		{
			Call("cursorMonitor_Tick", form, EventArgs.Empty);
		}

		string[] Logged()
		{
			return File.ReadAllLines(log);
		}

		/// <summary>
		/// Tests sample (5, 5) for the top-left corner, (120, 5) for top right and (5, 90) for
		/// bottom left.
		/// </summary>
		Color Preview(int x, int y)
		{
			return ((Bitmap)Get<PictureBox>("pictureBox2").Image).GetPixel(x, y);
		}

		[Fact]
		public void FirstRunStoresDefaultsAndRegistersAutostart()
		{
			// With no settings key, showing the form stores defaults: sensitivity 1, power mode 1,
			// enabled, only upper-left, plus an autostart entry.
			Start();

			Assert.Equal(1, Stored("Sensitivity"));
			Assert.Equal(1, Stored("PowerMode"));
			Assert.Equal("True", Stored("Enabled"));
			Assert.Equal("True", Stored("UpperLeft"));
			Assert.Equal("False", Stored("UpperRight"));
			Assert.Equal("False", Stored("LowerLeft"));
			Assert.Equal("False", Stored("LowerRight"));
			Assert.Equal(Application.ExecutablePath, RunValue());
			Assert.True(Get<CheckBox>("chkStartWithWindows").Checked);
			Assert.True(Get<Timer>("cursorMonitor").Enabled);
			Assert.Equal("Build 1.1", Get<Label>("lblBuild").Text);
			CheckBox lockBox = Get<CheckBox>("chkLockWorkstation");
			Assert.False(lockBox.Enabled);
			Assert.StartsWith("Lock Workstation (2000/XP/2003 Only)", lockBox.Text);
			Assert.False(Get<bool>("lockWorkstation"));
		}

		[Fact]
		public void LaterRunReadsStoredValuesAndLeavesAutostartOff()
		{
			// Monitoring off, sensitivity 6, power mode 2, only upper-right; with no Run entry,
			// autostart stays unchecked.
			Store(6, 2, false, false, true);
			Start();

			Assert.False(Get<Timer>("cursorMonitor").Enabled);
			Assert.Equal("Enable", Get<MenuItem>("menuItem1").Text);
			Assert.Equal(6, Get<int>("greenSpotSensitivity"));
			Assert.Equal(2, Get<int>("greenSpotPowerMode"));
			Assert.False(Get<bool>("greenSpotUpperLeft"));
			Assert.True(Get<bool>("greenSpotUpperRight"));
			Assert.False(Get<CheckBox>("chkStartWithWindows").Checked);
			Assert.Null(RunValue());
		}

		[Fact]
		public void TrayClickShowsStoredSettings()
		{
			Store(3, 2, true, false, true);
			Start();
			form.Hide();

			LeftClickTray();

			Assert.True(form.Visible);
			Assert.Equal("Medium", Get<ComboBox>("cboSensitivity").Text);
			Assert.Equal("Monitor Off", Get<ComboBox>("cboPowerMode").Text);
			Assert.False(Get<CheckBox>("chkTopLeft").Checked);
			Assert.True(Get<CheckBox>("chkTopRight").Checked);
			// Enabled corners paint GreenYellow and disabled ones stay transparent, ARGB 0.
			Assert.Equal(Color.GreenYellow.ToArgb(), Preview(120, 5).ToArgb());
			Assert.Equal(0, Preview(5, 5).ToArgb());
			Assert.Equal("Enabled" + Environment.NewLine + "(click to disable)", Get<Label>("lblEnabled").Text);
			Assert.NotEqual("", Get<ToolTip>("toolTip").GetToolTip(Get<ComboBox>("cboSensitivity")));
		}

		[Fact]
		public void SettingsMapStoredModesAndUnknownOnesToHighAndStandby()
		{
			// Parallel cases: 5 is no known sensitivity and 7 no known power mode, so they show
			// High and Monitor Standby and the fields reset to 1, as in 6,7 becoming 6,1.
			int[] sensitivities = { 1, 3, 6, 5 };
			int[] powerModes = { 1, 2, 7, 2 };
			string[] levels = { "High", "Medium", "Low", "High" };
			string[] actions = { "Monitor Standby", "Monitor Off", "Monitor Standby", "Monitor Off" };
			int[] storedSensitivities = { 1, 3, 6, 1 };
			int[] storedPowerModes = { 1, 2, 1, 2 };
			for (int i = 0; i < sensitivities.Length; i++)
			{
				Store(sensitivities[i], powerModes[i], true, true, false);
				Start();

				// Opening settings from the tray menu maps the fields onto the combo boxes, so the
				// reset is checked after this click.
				Get<MenuItem>("menuItem3").PerformClick();

				Assert.Equal(levels[i], Get<ComboBox>("cboSensitivity").Text);
				Assert.Equal(actions[i], Get<ComboBox>("cboPowerMode").Text);
				Assert.Equal(storedSensitivities[i], Get<int>("greenSpotSensitivity"));
				Assert.Equal(storedPowerModes[i], Get<int>("greenSpotPowerMode"));
			}
		}

		[Fact]
		public void ApplyStoresSettingsAndAutostartChoice()
		{
			Store(1, 1, true, true, false);
			Start();
			LeftClickTray();

			Get<CheckBox>("chkBottomLeft").Checked = true;
			Assert.Equal(Color.GreenYellow.ToArgb(), Preview(5, 90).ToArgb());
			// Index 0 is Low and power index 1 is Monitor Off, so Apply stores 6 and 2.
			Get<ComboBox>("cboSensitivity").SelectedIndex = 0;
			Get<ComboBox>("cboPowerMode").SelectedIndex = 1;
			Get<CheckBox>("chkStartWithWindows").Checked = true;
			Get<Button>("btnApply").PerformClick();

			Assert.False(form.Visible);
			Assert.Equal(6, Stored("Sensitivity"));
			Assert.Equal(2, Stored("PowerMode"));
			Assert.Equal("True", Stored("LowerLeft"));
			Assert.Equal("False", Stored("LockWorkstation"));
			Assert.Equal(Application.ExecutablePath, RunValue());

			// A second Apply with the box cleared removes the Run entry again.
			LeftClickTray();
			Get<CheckBox>("chkStartWithWindows").Checked = false;
			Get<Button>("btnApply").PerformClick();
			Assert.Null(RunValue());
		}

		[Fact]
		public void ToggleSwitchesMonitoringAndStoresIt()
		{
			Store(1, 1, true, true, false);
			Start();
			LeftClickTray();
			Icon enabledIcon = Get<NotifyIcon>("trayIcon").Icon;

			// Menu item, label and picture each toggle the same state: timer, menu text, stored
			// flag, tray icon and preview colour.
			Get<MenuItem>("menuItem1").PerformClick();

			Assert.False(Get<Timer>("cursorMonitor").Enabled);
			Assert.Equal("Enable", Get<MenuItem>("menuItem1").Text);
			Assert.Equal("False", Stored("Enabled"));
			Assert.NotSame(enabledIcon, Get<NotifyIcon>("trayIcon").Icon);
			// While disabled, the enabled upper-left corner shows DarkOrange instead of
			// GreenYellow.
			Assert.Equal(Color.DarkOrange.ToArgb(), Preview(5, 5).ToArgb());

			Click("lblEnabled");
			Assert.True(Get<Timer>("cursorMonitor").Enabled);
			Assert.Equal("Disable", Get<MenuItem>("menuItem1").Text);
			Assert.Equal("True", Stored("Enabled"));
			Assert.Equal("Enabled" + Environment.NewLine + "(click to disable)", Get<Label>("lblEnabled").Text);

			Click("pictureBox2");
			Assert.False(Get<Timer>("cursorMonitor").Enabled);
			Assert.Equal("Disabled" + Environment.NewLine + "(click to enable)", Get<Label>("lblEnabled").Text);
		}

		[Fact]
		public void CornerHeldPastSensitivitySendsPowerCommandEachTick()
		{
			// With sensitivity 1 the first corner tick only counts and the second sends; the last
			// argument 2 is the stored power mode, and every later tick sends again.
			Store(1, 2, true, true, false);
			Start();

			Cursor.Position = new Point(0, 0);
			Tick();
			Assert.Empty(Logged());
			Tick();
			Assert.Equal(new[] { "SendMessage(0xFFFF, 0x112, 0xF170, 2)" }, Logged());
			Tick();
			Assert.Equal(2, Logged().Length);
		}

		[Fact]
		public void LeavingTheCornerResetsTheCount()
		{
			Store(1, 1, true, true, false);
			Start();

			// The away tick resets the count, so the third tick is again only the first in the
			// corner and the fourth sends.
			Cursor.Position = new Point(0, 0);
			Tick();
			Cursor.Position = new Point(100, 100);
			Tick();
			Cursor.Position = new Point(0, 0);
			Tick();
			Assert.Empty(Logged());
			Tick();
			Assert.Single(Logged());
		}

		[Fact]
		public void CornerNotEnabledSendsNothing()
		{
			Store(1, 1, true, true, false);
			Start();

			// The virtual screen's top-right pixel; only upper-left is enabled, so nothing is sent
			// however long the cursor stays.
			Cursor.Position = new Point(SystemInformation.VirtualScreen.Width - 1, 0);
			Tick();
			Tick();
			Tick();
			Assert.Empty(Logged());
		}

		[Fact]
		public void LockingOpensInputDesktopLocksAfterThePowerCommandAndClosesTheDesktop()
		{
			Store(1, 1, true, true, false);
			Start();
			Set("lockWorkstation", true);

			Cursor.Position = new Point(0, 0);
			// Each tick opens and closes the input desktop; only the second, past the threshold,
			// sends power mode 1 and locks before closing.
			Tick();
			Tick();
			Assert.Equal(new[] {
				"OpenInputDesktop(0, 0, 1)",
				"CloseDesktop(1)",
				"OpenInputDesktop(0, 0, 1)",
				"SendMessage(0xFFFF, 0x112, 0xF170, 1)",
				"LockWorkstation()",
				"CloseDesktop(1)" }, Logged());
		}

		[Fact]
		public void DonationsOpenFromTrayMenuAndPicture()
		{
			Start();
			// Counted relative to before, since Donate windows from earlier tests may still be
			// open.
			int before = DonateWindows();

			Get<MenuItem>("menuItem5").PerformClick();
			Assert.Equal(before + 1, DonateWindows());
			Click("pictureBox3");
			Assert.Equal(before + 2, DonateWindows());
		}

		static int DonateWindows()
		{
			int open = 0;
			foreach (Form window in Application.OpenForms)
			{
				if (window is Donate && window.Visible && window.Text == "Donations")
					open++;
			}
			return open;
		}

		[Fact]
		public void QuitButtonSavesAndTrayQuitDoesNot()
		{
			Store(1, 1, true, true, false);
			Start();
			LeftClickTray();
			// Index 1 is Medium, stored as 3 only once Exit saves it.
			Get<ComboBox>("cboSensitivity").SelectedIndex = 1;

			// Quit from the tray hides the icon without saving, so sensitivity is still 1.
			Get<MenuItem>("menuItem6").PerformClick();
			Assert.False(Get<NotifyIcon>("trayIcon").Visible);
			Assert.Equal(1, Stored("Sensitivity"));

			Get<Button>("btnExit").PerformClick();
			Assert.Equal(3, Stored("Sensitivity"));
		}
	}
}
