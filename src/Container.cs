/*
 * Runs as a tray application that watches the mouse pointer once a second and, when it rests in an
 * enabled screen corner long enough, broadcasts a monitor power command and can also lock the
 * workstation. Load reads settings from the current user's registry into fields, writing defaults
 * for anything absent; the settings dialog edits those fields through its controls, and Apply or
 * the Quit button writes them back along with the autorun entry. The timer's Enabled flag is the
 * on/off state, mirrored by the tray menu text, the tray icon image and a registry value. The tick
 * handler shares one counter across all corners and resets it whenever the pointer is in no
 * enabled corner.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Standby
{
	/// <summary>
	/// Form hosting both the hidden tray logic and the settings dialog; it stays minimized and off
	/// the taskbar except while showSettings has it open.
	/// </summary>
	public class Container : System.Windows.Forms.Form
	{
		/// <summary>
		/// Fires cursorMonitor_Tick every 1000 ms; its Enabled property doubles as the on/off
		/// switch that toggleEnabled, loadRegistryKeys and the "Enabled" registry value keep in
		/// step.
		/// </summary>
		private System.Windows.Forms.Timer cursorMonitor;
		private System.Windows.Forms.NotifyIcon trayIcon;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lblBuild;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.ComboBox cboSensitivity;
		private System.Windows.Forms.ComboBox cboPowerMode;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox chkBottomLeft;
		private System.Windows.Forms.CheckBox chkBottomRight;
		private System.Windows.Forms.CheckBox chkTopRight;
		private System.Windows.Forms.CheckBox chkTopLeft;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Label lblAbout;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private MenuItem menuItem2;
		private MenuItem menuItem5;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.ImageList trayImages;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.PictureBox pictureBox4;
		private MenuItem menuItem4;
		private Label lblEnabled;
		private CheckBox chkStartWithWindows;
		private CheckBox chkLockWorkstation;
		private MenuItem menuItem6;


		/// <summary>
		/// Number of consecutive ticks the pointer has spent in an enabled corner; any tick with
		/// the pointer elsewhere resets it to 0.
		/// </summary>
		private int greenSpotCounter = 0;
		/// <summary>
		/// Tick threshold the counter must exceed; the combo box maps Low, Medium and High to 6, 3
		/// and 1, and it is stored as an integer "Sensitivity" value.
		/// </summary>
		private int greenSpotSensitivity = 1;
		/// <summary>
		/// Sent as lParam of the monitor power command; 1 and 2 match the two power mode entries,
		/// which Win32 treats as low power and off.
		/// </summary>
		private int greenSpotPowerMode = 1; // Monitor Standby

		/// <summary>
		/// Forced to false on systems other than NT major version 5; when true the tick handler
		/// also checks the input desktop and locks the session after the power command.
		/// </summary>
		private bool lockWorkstation = true;
		/// <summary>
		/// One flag per corner, edited by the four corner check boxes and saved as "True"/"False"
		/// strings.
		/// </summary>
		private bool greenSpotUpperLeft = true;
		private bool greenSpotUpperRight = false;
		private bool greenSpotLowerLeft = false;
		private bool greenSpotLowerRight = false;

		public enum SystemOS
		{
			WinErr = 0,
			Win95 = 1,
			Win98,
			WinME,
			WinNT,
			Win2K,
			WinXP,
			Win32s
		};	
		/// <summary>
		/// ANSI SendMessage, used only to broadcast the monitor power system command.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessageA")]
		public static extern uint SendMessage(IntPtr hWnd,uint wMsg,uint wParam,uint lParam); 
		[DllImport("user32.dll", EntryPoint = "LockWorkStation")]
		public static extern bool LockWorkstation();
		[DllImport("user32.dll")]
		public static extern bool SwitchDesktop();
		/// <summary>
		/// Returns a desktop handle as an int; the tick handler treats 0 as failure and skips the
		/// corner check.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int OpenInputDesktop(int dwFlags, bool Inherit, int AccessFlags);
		[DllImport("user32.dll")]
		public static extern bool CloseDesktop(int hDesktop);
		/// <summary>
		/// Frees the unmanaged icon handle created by Bitmap.GetHicon once the tray icon has been
		/// cloned from it.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// Starts minimized and off the taskbar so that only the tray icon appears at launch.
		/// </summary>
		public Container()
		{
			InitializeComponent();
			this.WindowState = FormWindowState.Minimized;
			ShowInTaskbar = false;
		}

		/// <summary>
		/// Disposes the tray icon explicitly ahead of the component container, which removes it
		/// from the notification area.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				trayIcon.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Designer-built layout; beyond placement it enables cursorMonitor with a 1000 ms
		/// interval, attaches the context menu to the tray icon and wires every event handler used
		/// below, including Form1_Load.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Container));
			this.cursorMonitor = new System.Windows.Forms.Timer(this.components);
			this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new MenuItem();
			this.menuItem5 = new MenuItem();
			this.menuItem4 = new MenuItem();
			this.menuItem6 = new MenuItem();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.btnApply = new System.Windows.Forms.Button();
			this.lblBuild = new System.Windows.Forms.Label();
			this.btnExit = new System.Windows.Forms.Button();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.chkBottomLeft = new System.Windows.Forms.CheckBox();
			this.chkBottomRight = new System.Windows.Forms.CheckBox();
			this.chkTopRight = new System.Windows.Forms.CheckBox();
			this.chkTopLeft = new System.Windows.Forms.CheckBox();
			this.cboSensitivity = new System.Windows.Forms.ComboBox();
			this.cboPowerMode = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblAbout = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.trayImages = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.lblEnabled = new System.Windows.Forms.Label();
			this.chkStartWithWindows = new System.Windows.Forms.CheckBox();
			this.chkLockWorkstation = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// cursorMonitor
			// 
			this.cursorMonitor.Enabled = true;
			this.cursorMonitor.Interval = 1000;
			this.cursorMonitor.Tick += new System.EventHandler(this.cursorMonitor_Tick);
			// 
			// trayIcon
			// 
			this.trayIcon.ContextMenu = this.contextMenu;
			this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
			this.trayIcon.Text = "GreenScreen 1.1";
			this.trayIcon.Visible = true;
			this.trayIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseDown);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuItem1,
																						this.menuItem3,
																						this.menuItem2,
																						this.menuItem5,
																						this.menuItem4,
																						this.menuItem6});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "Disable";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "Settings";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.Text = "-";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 3;
			this.menuItem5.Text = "Donations ;-)";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 4;
			this.menuItem4.Text = "-";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 5;
			this.menuItem6.Text = "Quit";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(312, 68);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// btnApply
			// 
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(224, 256);
			this.btnApply.Name = "btnApply";
			this.btnApply.TabIndex = 6;
			this.btnApply.Text = "&Apply";
			this.btnApply.Click += new System.EventHandler(this.cmdApply_Click);
			// 
			// lblBuild
			// 
			this.lblBuild.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblBuild.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblBuild.Location = new System.Drawing.Point(8, 256);
			this.lblBuild.Name = "lblBuild";
			this.lblBuild.Size = new System.Drawing.Size(128, 16);
			this.lblBuild.TabIndex = 8;
			// 
			// btnExit
			// 
			this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnExit.Location = new System.Drawing.Point(144, 256);
			this.btnExit.Name = "btnExit";
			this.btnExit.TabIndex = 9;
			this.btnExit.Text = "&Quit";
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = System.Drawing.Color.SteelBlue;
			this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox2.Location = new System.Drawing.Point(24, 88);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(125, 96);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox2.TabIndex = 10;
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
			// 
			// chkBottomLeft
			// 
			this.chkBottomLeft.BackColor = System.Drawing.SystemColors.Control;
			this.chkBottomLeft.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkBottomLeft.Location = new System.Drawing.Point(8, 168);
			this.chkBottomLeft.Name = "chkBottomLeft";
			this.chkBottomLeft.Size = new System.Drawing.Size(16, 24);
			this.chkBottomLeft.TabIndex = 11;
			this.chkBottomLeft.CheckedChanged += new System.EventHandler(this.chkBottomLeft_CheckedChanged);
			// 
			// chkBottomRight
			// 
			this.chkBottomRight.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkBottomRight.Location = new System.Drawing.Point(152, 168);
			this.chkBottomRight.Name = "chkBottomRight";
			this.chkBottomRight.Size = new System.Drawing.Size(16, 24);
			this.chkBottomRight.TabIndex = 12;
			this.chkBottomRight.CheckedChanged += new System.EventHandler(this.chkBottomRight_CheckedChanged);
			// 
			// chkTopRight
			// 
			this.chkTopRight.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkTopRight.Location = new System.Drawing.Point(152, 80);
			this.chkTopRight.Name = "chkTopRight";
			this.chkTopRight.Size = new System.Drawing.Size(16, 24);
			this.chkTopRight.TabIndex = 13;
			this.chkTopRight.CheckedChanged += new System.EventHandler(this.chkTopRight_CheckedChanged);
			// 
			// chkTopLeft
			// 
			this.chkTopLeft.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkTopLeft.Location = new System.Drawing.Point(8, 80);
			this.chkTopLeft.Name = "chkTopLeft";
			this.chkTopLeft.Size = new System.Drawing.Size(16, 24);
			this.chkTopLeft.TabIndex = 14;
			this.chkTopLeft.CheckedChanged += new System.EventHandler(this.chkTopLeft_CheckedChanged);
			// 
			// cboSensitivity
			// 
			this.cboSensitivity.Items.AddRange(new object[] {
																"Low",
																"Medium",
																"High"});
			this.cboSensitivity.Location = new System.Drawing.Point(184, 112);
			this.cboSensitivity.Name = "cboSensitivity";
			this.cboSensitivity.Size = new System.Drawing.Size(112, 21);
			this.cboSensitivity.TabIndex = 15;
			this.cboSensitivity.SelectedIndexChanged += new System.EventHandler(this.cboSensitivity_SelectedIndexChanged);
			// 
			// cboPowerMode
			// 
			this.cboPowerMode.Items.AddRange(new object[] {
															  "Monitor Standby",
															  "Monitor Off"});
			this.cboPowerMode.Location = new System.Drawing.Point(184, 152);
			this.cboPowerMode.Name = "cboPowerMode";
			this.cboPowerMode.Size = new System.Drawing.Size(112, 21);
			this.cboPowerMode.TabIndex = 16;
			this.cboPowerMode.SelectedIndexChanged += new System.EventHandler(this.cboPowerMode_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.label1.Location = new System.Drawing.Point(184, 96);
			this.label1.Name = "label1";
			this.label1.TabIndex = 17;
			this.label1.Text = "Sensitivity";
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.label2.Location = new System.Drawing.Point(184, 136);
			this.label2.Name = "label2";
			this.label2.TabIndex = 18;
			this.label2.Text = "Power Mode";
			// 
			// lblAbout
			// 
			this.lblAbout.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblAbout.Location = new System.Drawing.Point(8, 272);
			this.lblAbout.Name = "lblAbout";
			this.lblAbout.Size = new System.Drawing.Size(120, 23);
			this.lblAbout.TabIndex = 19;
			this.lblAbout.Text = "© 2003, MellaTor";
			// 
			// toolTip
			// 
			this.toolTip.ShowAlways = true;
			// 
			// pictureBox3
			// 
			this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.Location = new System.Drawing.Point(232, 184);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(62, 31);
			this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox3.TabIndex = 20;
			this.pictureBox3.TabStop = false;
			this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
			// 
			// trayImages
			// 
			this.trayImages.ImageSize = new System.Drawing.Size(16, 16);
			this.trayImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("trayImages.ImageStream")));
			this.trayImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pictureBox4
			// 
			this.pictureBox4.BackColor = System.Drawing.Color.WhiteSmoke;
			this.pictureBox4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox4.Location = new System.Drawing.Point(-8, 248);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(328, 48);
			this.pictureBox4.TabIndex = 119;
			this.pictureBox4.TabStop = false;
			// 
			// lblEnabled
			// 
			this.lblEnabled.BackColor = System.Drawing.Color.SteelBlue;
			this.lblEnabled.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblEnabled.ForeColor = System.Drawing.Color.White;
			this.lblEnabled.Location = new System.Drawing.Point(32, 120);
			this.lblEnabled.Name = "lblEnabled";
			this.lblEnabled.Size = new System.Drawing.Size(104, 24);
			this.lblEnabled.TabIndex = 120;
			this.lblEnabled.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblEnabled.Click += new System.EventHandler(this.lblEnabled_Click);
			// 
			// chkStartWithWindows
			// 
			this.chkStartWithWindows.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkStartWithWindows.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.chkStartWithWindows.Location = new System.Drawing.Point(8, 192);
			this.chkStartWithWindows.Name = "chkStartWithWindows";
			this.chkStartWithWindows.Size = new System.Drawing.Size(208, 24);
			this.chkStartWithWindows.TabIndex = 122;
			this.chkStartWithWindows.Text = "Start with Windows";
			this.chkStartWithWindows.CheckedChanged += new System.EventHandler(this.chkStartWithWindows_CheckedChanged);
			// 
			// chkLockWorkstation
			// 
			this.chkLockWorkstation.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkLockWorkstation.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.chkLockWorkstation.Location = new System.Drawing.Point(8, 216);
			this.chkLockWorkstation.Name = "chkLockWorkstation";
			this.chkLockWorkstation.Size = new System.Drawing.Size(256, 24);
			this.chkLockWorkstation.TabIndex = 123;
			this.chkLockWorkstation.Text = "Lock Workstation";
			this.chkLockWorkstation.CheckedChanged += new System.EventHandler(this.chkLockWorkstation_CheckedChanged);
			// 
			// Container
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(306, 288);
			this.ControlBox = false;
			this.Controls.Add(this.chkLockWorkstation);
			this.Controls.Add(this.chkStartWithWindows);
			this.Controls.Add(this.lblEnabled);
			this.Controls.Add(this.pictureBox3);
			this.Controls.Add(this.lblAbout);
			this.Controls.Add(this.cboPowerMode);
			this.Controls.Add(this.cboSensitivity);
			this.Controls.Add(this.chkTopLeft);
			this.Controls.Add(this.chkTopRight);
			this.Controls.Add(this.chkBottomRight);
			this.Controls.Add(this.chkBottomLeft);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.lblBuild);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Container";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "GreenScreen 1.1";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Windows Forms requires a single-threaded apartment; Application.Run keeps the message
		/// loop alive after the form is hidden.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Container());
		}
		/// <summary>
		/// Hides the form, makes both drop-downs selection-only so only the listed strings can be
		/// chosen, shows the enabled tray image, then loads settings.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			this.WindowState = FormWindowState.Minimized;
			this.Visible = false;
			lblBuild.Text = "Build " + Application.ProductVersion;
			cboSensitivity.DropDownStyle = ComboBoxStyle.DropDownList;
			cboPowerMode.DropDownStyle = ComboBoxStyle.DropDownList;

			Bitmap oBitmap;
			oBitmap = (Bitmap)trayImages.Images[0];

			// GetHicon creates an unmanaged icon; the Clone gives the NotifyIcon its own copy so
			// the handle can be destroyed right away.
			IntPtr hIcon = oBitmap.GetHicon();
			trayIcon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
			DestroyIcon(hIcon);

			loadRegistryKeys();
		}
		/// <summary>
		/// Reads the autorun entry and every setting into fields and controls, writing the default
		/// for any value that is absent. Any exception is shown in a message box and leaves the
		/// remaining settings at their current values.
		/// </summary>
		private void loadRegistryKeys()
		{
			try
			{
				// autorun
				Microsoft.Win32.RegistryKey autoRun = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run",true);

				// Creates the Run key if it is missing; no startup entry can exist in that case,
				// so the check box stays cleared.
				if (autoRun == null)
				{
					autoRun = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion",true);
					autoRun.CreateSubKey("Run");
					autoRun.Flush();
					autoRun.Close();
				}
				else
				{
					if (autoRun.GetValue("GreenScreen") != null)
					{
						chkStartWithWindows.Checked = true;
					}
					autoRun.Flush();
					autoRun.Close();
				}

				// settings
				Microsoft.Win32.RegistryKey standBy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\MellaTor\GreenScreen",true);
				// A missing settings key marks first run: the program registers itself to start
				// with Windows and then creates the key.
				if (standBy == null)
				{
					Microsoft.Win32.RegistryKey autoRun2 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run",true);
					autoRun2.SetValue("GreenScreen",Application.ExecutablePath);
					autoRun2.Flush();
					autoRun2.Close();

					chkStartWithWindows.Checked = true;
					standBy = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\MellaTor\GreenScreen");
				}

				// sensitivity
				if (standBy.GetValue("Sensitivity") != null)
				{
					// Integers are saved as DWORD values and come back boxed as int, so a direct
					// cast works here, unlike the boolean settings below.
					greenSpotSensitivity = (int)standBy.GetValue("Sensitivity");
				}
				else
				{
					standBy.SetValue("Sensitivity",greenSpotSensitivity);
				}

				// power mode
				if (standBy.GetValue("PowerMode") != null)
				{
					greenSpotPowerMode = (int)standBy.GetValue("PowerMode");
				}
				else
				{
					standBy.SetValue("PowerMode",greenSpotPowerMode);
				}

				// enabled
				if (standBy.GetValue("Enabled") != null)
				{
					// SetValue stores a bool as its string form, "True" or "False", which is why
					// the value is read back as a string and parsed.
					cursorMonitor.Enabled = bool.Parse((string)standBy.GetValue("Enabled"));
				}
				else
				{
					standBy.SetValue("Enabled",true);
					cursorMonitor.Enabled = true;
				}
				// Brings the menu text and tray icon in line with the loaded state, because
				// toggleEnabled reads the menu text to decide which way to switch.
				if (cursorMonitor.Enabled == true)
				{
					menuItem1.Text = "Disable";
					cursorMonitor.Enabled = true;
					Bitmap oBitmap;
					oBitmap = (Bitmap)trayImages.Images[0];
					IntPtr hIcon = oBitmap.GetHicon();
					trayIcon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
					DestroyIcon(hIcon);
				}
				else
				{
					menuItem1.Text = "Enable";
					cursorMonitor.Enabled = false;
					Bitmap oBitmap;
					oBitmap = (Bitmap)trayImages.Images[1];
					IntPtr hIcon = oBitmap.GetHicon();
					trayIcon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
					DestroyIcon(hIcon);
				}

				// lock work station
				if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5)
				{
					if (standBy.GetValue("LockWorkstation") != null)
					{
						lockWorkstation = System.Boolean.Parse((string)standBy.GetValue("LockWorkstation"));
					}
					else
					{
						standBy.SetValue("LockWorkstation",lockWorkstation);
					}
				}
				else
				{
					lockWorkstation = false;
					chkLockWorkstation.Text = chkLockWorkstation.Text + " (2000/XP/2003 Only)";
					chkLockWorkstation.Enabled = false;
				}
				// Setting Checked raises chkLockWorkstation_CheckedChanged, which copies the same
				// value back into lockWorkstation.
				chkLockWorkstation.Checked = lockWorkstation;

				// spot locations
				if (standBy.GetValue("UpperLeft") != null)
				{
					greenSpotUpperLeft = System.Boolean.Parse((string)standBy.GetValue("UpperLeft"));
				}
				else
				{
					standBy.SetValue("UpperLeft",greenSpotUpperLeft);
				}
				if (standBy.GetValue("LowerLeft") != null)
				{
					greenSpotLowerLeft = System.Boolean.Parse((string)standBy.GetValue("LowerLeft"));
				}
				else
				{
					standBy.SetValue("LowerLeft",greenSpotLowerLeft);
				}
				if (standBy.GetValue("UpperRight") != null)
				{
					greenSpotUpperRight = System.Boolean.Parse((string)standBy.GetValue("UpperRight"));
				}
				else
				{
					standBy.SetValue("UpperRight",greenSpotUpperRight);
				}
				if (standBy.GetValue("LowerRight") != null)
				{
					greenSpotLowerRight = System.Boolean.Parse((string)standBy.GetValue("LowerRight"));
				}
				else
				{
					standBy.SetValue("LowerRight",greenSpotLowerRight);
				}

				// close key
				standBy.Flush();
				standBy.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Runs once a second while enabled. The pointer counts as in a corner when it is within
		/// one pixel of the left or top edge, or at or past the last pixel of the virtual screen's
		/// width or height. Corners are tested in a fixed order and the first enabled match wins;
		/// once the counter exceeds the threshold, every further tick in the corner sends the
		/// command again until the pointer leaves.
		/// </summary>
		private void cursorMonitor_Tick(object sender, System.EventArgs e)
		{
			int hDesktop;

			if (lockWorkstation)
			{
				// A zero handle skips the whole check for this tick, including the counter reset.
				hDesktop = OpenInputDesktop(0, false, 1);
			}
			else
			{
				// Any nonzero value lets the check run; no desktop is opened here, and
				// CloseDesktop is skipped below because lockWorkstation is false.
				hDesktop = 1;
			}

			// Example: a virtual screen 1920 pixels wide gives xPos 1919, the rightmost pixel
			// column.
			int xPos = SystemInformation.VirtualScreen.Width-1;
			int yPos = SystemInformation.VirtualScreen.Height-1;
			if (hDesktop != 0)
			{		
				if ((Cursor.Position.X <= 1) && (Cursor.Position.Y <= 1) && (greenSpotUpperLeft == true))
				{
					greenSpotCounter++;
					// The corner must be held for more than greenSpotSensitivity one-second ticks.
					// High (1) fires on the second tick, about 2 s; Medium (3) after about 4 s;
					// Low (6) after about 7 s.
					if (greenSpotCounter > greenSpotSensitivity)
					{
						// Broadcasts WM_SYSCOMMAND with SC_MONITORPOWER to all top-level windows;
						// lParam carries the chosen power mode.
						SendMessage((IntPtr)0xFFFF,0x0112,0xF170,(uint)greenSpotPowerMode);
						if (lockWorkstation == true)
						{
							LockWorkstation();
						}
					}
				}
				else if ((Cursor.Position.X >= xPos) && (Cursor.Position.Y <= 1) && (greenSpotUpperRight == true))
				{		
					greenSpotCounter++;
					if (greenSpotCounter > greenSpotSensitivity)
					{
						SendMessage((IntPtr)0xFFFF,0x0112,0xF170,(uint)greenSpotPowerMode);
						if (lockWorkstation == true)
						{
							LockWorkstation();
						}
					}
				}
				else if ((Cursor.Position.X <= 1) && (Cursor.Position.Y >= yPos) && (greenSpotLowerLeft == true))
				{		
					greenSpotCounter++;
					if (greenSpotCounter > greenSpotSensitivity)
					{
						SendMessage((IntPtr)0xFFFF,0x0112,0xF170,(uint)greenSpotPowerMode);
						if (lockWorkstation == true)
						{
							LockWorkstation();
						}
					}
				}
				else if ((Cursor.Position.X >= xPos) && (Cursor.Position.Y >= yPos) && (greenSpotLowerRight == true))
				{		
					greenSpotCounter++;
					if (greenSpotCounter > greenSpotSensitivity)
					{
						SendMessage((IntPtr)0xFFFF,0x0112,0xF170,(uint)greenSpotPowerMode);
						if (lockWorkstation == true)
						{
							LockWorkstation();
						}
					}
				}
				else
				{
					// Leaving every enabled corner restarts the count, so reaching the threshold
					// needs uninterrupted ticks in a corner.
					greenSpotCounter = 0;
				}
				// Closes only handles that OpenInputDesktop actually returned.
				if (lockWorkstation == true)
				{
					CloseDesktop(hDesktop);
				}
			}
		}
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			showSettings();
		}
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			GreenScreen.Donate donate = new GreenScreen.Donate();
			donate.Show();
		}
		/// <summary>
		/// Toggles the state and redraws the preview so an open settings dialog shows the new
		/// colour.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			toggleEnabled();
			getScreen();
		}
		private void trayIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				showSettings();
			}
		}
		private void groupBox2_Enter(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Saves the fields and the autorun choice, then hides the dialog back to the tray.
		/// </summary>
		private void cmdApply_Click(object sender, System.EventArgs e)
		{
			saveRegistryChanges();
			this.ShowInTaskbar = false;
			this.Visible = false;
			this.WindowState = FormWindowState.Minimized;
		}
		/// <summary>
		/// Unlike the Quit menu item, this exit saves the current settings first; hiding the tray
		/// icon before exit removes it from the notification area at once.
		/// </summary>
		private void btnExit_Click(object sender, System.EventArgs e)
		{
			this.trayIcon.Visible = false;
			this.saveRegistryChanges();
			Application.Exit();
		}
		/// <summary>
		/// The menu text is the source of truth: "Enable" means currently disabled. The new timer
		/// state is written to the "Enabled" value, which needs the settings key that
		/// loadRegistryKeys creates.
		/// </summary>
		private void toggleEnabled()
		{
			Bitmap oBitmap;

			if (menuItem1.Text == "Enable")
			{
				menuItem1.Text = "Disable";
				cursorMonitor.Enabled = true;
				oBitmap = (Bitmap)trayImages.Images[0];
				IntPtr hIcon = oBitmap.GetHicon();
				trayIcon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
				DestroyIcon(hIcon);
			}
			else
			{
				menuItem1.Text = "Enable";
				cursorMonitor.Enabled = false;
				oBitmap = (Bitmap)trayImages.Images[1];
				IntPtr hIcon = oBitmap.GetHicon();
				trayIcon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
				DestroyIcon(hIcon);
			}

			Microsoft.Win32.RegistryKey standBy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\MellaTor\GreenScreen",true);
			standBy.SetValue("Enabled",cursorMonitor.Enabled);
			standBy.Flush();
			standBy.Close();
		}
		/// <summary>
		/// Writes every setting field and adds or removes the autorun entry to match the check box.
		/// It relies on both keys existing, which loadRegistryKeys arranges.
		/// </summary>
		private void saveRegistryChanges()
		{
			// settings
			Microsoft.Win32.RegistryKey standBy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\MellaTor\GreenScreen",true);
			standBy.SetValue("Sensitivity",greenSpotSensitivity);
			standBy.SetValue("PowerMode",greenSpotPowerMode);
			standBy.SetValue("LockWorkstation",lockWorkstation);
			standBy.SetValue("UpperLeft",greenSpotUpperLeft);
			standBy.SetValue("UpperRight",greenSpotUpperRight);
			standBy.SetValue("LowerLeft",greenSpotLowerLeft);
			standBy.SetValue("LowerRight",greenSpotLowerRight);
			standBy.Flush();
			standBy.Close();

			// autorun
			Microsoft.Win32.RegistryKey autoRun = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run",true);

			if (chkStartWithWindows.Checked == true)
			{
				autoRun.SetValue("GreenScreen",Application.ExecutablePath);
			}
			else
			{
				// The false argument makes a missing value a no-op rather than an error.
				autoRun.DeleteValue("GreenScreen",false);
			}
			autoRun.Flush();
			autoRun.Close();
		}
		/// <summary>
		/// Shows the dialog and pushes the fields into the controls. Setting Checked and
		/// SelectedIndex raises the controls' change handlers, which write the fields back and
		/// redraw the preview.
		/// </summary>
		private void showSettings()
		{
			this.ShowInTaskbar = true;
			this.Visible = true;
			this.WindowState = FormWindowState.Normal;

			chkTopLeft.Checked = greenSpotUpperLeft;
			chkTopRight.Checked = greenSpotUpperRight;
			chkBottomLeft.Checked = greenSpotLowerLeft;
			chkBottomRight.Checked = greenSpotLowerRight;

			getScreen();

			toolTip.RemoveAll();
			toolTip.SetToolTip(cboSensitivity,"Set the Sensitivity of the GreenSpots." + Environment.NewLine + 
				"Setting a higher sensitivity reduces the delay before it activates power management.");
			toolTip.SetToolTip(cboPowerMode,"Set the Power Mode action of the GreenSpots.");
			toolTip.SetToolTip(chkBottomLeft,"Enable/Disable a GreenSpot in this corner of your desktop." + Environment.NewLine + 
				"Moving your mouse to a GreenSpot will activate your chosen Power Mode.");
			toolTip.SetToolTip(chkBottomRight,"Enable/Disable a GreenSpot in this corner of your desktop." + Environment.NewLine + 
				"Moving your mouse to a GreenSpot will activate your chosen Power Mode.");
			toolTip.SetToolTip(chkTopLeft,"Enable/Disable a GreenSpot in this corner of your desktop." + Environment.NewLine + 
				"Moving your mouse to a GreenSpot will activate your chosen Power Mode.");
			toolTip.SetToolTip(chkTopRight,"Enable/Disable a GreenSpot in this corner of your desktop." + Environment.NewLine + 
				"Moving your mouse to a GreenSpot will activate your chosen Power Mode.");
			toolTip.SetToolTip(btnExit,"Exit and Disable all GreenSpots.");
			toolTip.SetToolTip(btnApply,"Apply settings and close this dialog.");
			toolTip.SetToolTip(pictureBox2,"Represents the current locations of GreenSpots on your desktop." + Environment.NewLine + 
				"Click here to Enable//Disable GreenScreen.");
			toolTip.SetToolTip(lblEnabled,"Represents the current locations of GreenSpots on your desktop." + Environment.NewLine + 
				"Click here to Enable//Disable GreenScreen.");

			// Maps the tick threshold back to a list index; any other stored value selects High,
			// and the selection handler then sets the threshold to 1. For example, a stored 5
			// becomes 1.
			switch (greenSpotSensitivity)
			{
				case 1:
					cboSensitivity.SelectedIndex = 2;
					break;
				case 3:
					cboSensitivity.SelectedIndex = 1;
					break;
				case 6:
					cboSensitivity.SelectedIndex = 0;
					break;
				default:
					cboSensitivity.SelectedIndex = 2;
					break;
			}

			// Any power mode other than 1 or 2 selects Monitor Standby, and the selection handler
			// then resets the field to 1.
			switch (greenSpotPowerMode)
			{
				case 1:
					cboPowerMode.SelectedIndex = 0;
					break;
				case 2:
					cboPowerMode.SelectedIndex = 1;
					break;
				default:
					cboPowerMode.SelectedIndex = 0;
					break;
			}

			if (cursorMonitor.Enabled)
			{
				lblEnabled.ForeColor = Color.White;
				lblEnabled.Text = "Enabled" + Environment.NewLine + "(click to disable)";
			}
			else
			{
				lblEnabled.ForeColor = Color.Orange;
				lblEnabled.Text = "Disabled" + Environment.NewLine + "(click to enable)";
			}
			this.Refresh();
		}
		/// <summary>
		/// Draws the corner preview: a 125×96 bitmap, the size of pictureBox2, with a 10×10 square
		/// in each checked corner, green-yellow while enabled and orange while disabled. It reads
		/// the check boxes, not the fields.
		/// </summary>
		private void getScreen()
		{
			int x;
			int y;
			Bitmap myBitmap = new Bitmap(125,96);
			Color myColor;
			if (this.cursorMonitor.Enabled)
			{
				myColor = Color.GreenYellow;
			}
			else
			{
				myColor = Color.DarkOrange;
			}
			if (chkTopLeft.Checked == true)
			{
				for(x=0; x<10; ++x)
				{
					for(y=0; y<10; ++y)
					{
						myBitmap.SetPixel(x,y,myColor);
					}
				}
			}

			if (chkTopRight.Checked == true)
			{
				for(x=115; x<125; ++x)
				{
					for(y=0; y<10; ++y)
					{
						myBitmap.SetPixel(x,y,myColor);
					}
				}
			}

			if (chkBottomRight.Checked == true)
			{
				for(x=115; x<125; ++x)
				{
					for(y=86; y<96; ++y)
					{
						myBitmap.SetPixel(x,y,myColor);
					}
				}
			}

			if (chkBottomLeft.Checked == true)
			{
				for(x=0; x<10; ++x)
				{
					for(y=86; y<96; ++y)
					{
						myBitmap.SetPixel(x,y,myColor);
					}
				}
			}

			this.pictureBox2.Image = myBitmap;
		}
		/// <summary>
		/// Each corner box updates its field at once and redraws the preview; the registry is
		/// written only by Apply or the Quit button.
		/// </summary>
		private void chkTopLeft_CheckedChanged(object sender, System.EventArgs e)
		{
			greenSpotUpperLeft = chkTopLeft.Checked;
			getScreen();
		}
		private void chkTopRight_CheckedChanged(object sender, System.EventArgs e)
		{
			greenSpotUpperRight = chkTopRight.Checked;
			getScreen();
		}
		private void chkBottomLeft_CheckedChanged(object sender, System.EventArgs e)
		{
			greenSpotLowerLeft = chkBottomLeft.Checked;
			getScreen();
		}
		private void chkBottomRight_CheckedChanged(object sender, System.EventArgs e)
		{
			greenSpotLowerRight = chkBottomRight.Checked;
			getScreen();
		}
		/// <summary>
		/// Exits without saving changes made in the dialog.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			this.trayIcon.Visible = false;
			Application.Exit();
		}
		private void pictureBox3_Click(object sender, System.EventArgs e)
		{
			GreenScreen.Donate donate = new GreenScreen.Donate();
			donate.Show();
		}
		/// <summary>
		/// Matches on the item text, so an entry whose text is not one of these three leaves the
		/// threshold unchanged.
		/// </summary>
		private void cboSensitivity_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string x = cboSensitivity.Items[cboSensitivity.SelectedIndex].ToString();
			switch (x)
			{
				case "Low":
					greenSpotSensitivity = 6;
					break;
				case "Medium":
					greenSpotSensitivity = 3;
					break;
				case "High":
					greenSpotSensitivity = 1;
					break;
			}
		}
		private void cboPowerMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string x = cboPowerMode.Items[cboPowerMode.SelectedIndex].ToString();
			switch (x)
			{
				case "Monitor Standby":
					greenSpotPowerMode = 1;
					break;
				case "Monitor Off":
					greenSpotPowerMode = 2;
					break;
				default:
					break;
			}		
		}
		private void pictureBox2_Click(object sender, System.EventArgs e)
		{
			toggleEnabled();
			showSettings();
		}
		private void lblEnabled_Click(object sender, System.EventArgs e)
		{
			toggleEnabled();
			showSettings();
		}
		/// <summary>
		/// The check box state is read only in saveRegistryChanges.
		/// </summary>
		private void chkStartWithWindows_CheckedChanged(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Takes effect on the next tick, before any save.
		/// </summary>
		private void chkLockWorkstation_CheckedChanged(object sender, System.EventArgs e)
		{
			lockWorkstation = chkLockWorkstation.Checked;
		}
	}
}
