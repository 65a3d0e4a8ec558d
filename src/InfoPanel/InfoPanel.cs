/*
 * Embeds a small borderless WinForms panel of labels inside a host window given by its handle, and
 * exposes stdcall entry points that native code calls to create, update and release that panel.
 * Init_Info_Panel builds a GuestForm for each new handle, records it in the mapping dictionary and
 * starts a thread that runs GUI.RunForm, which reparents the form into the host window and runs
 * its message loop. Init hands the handle and form to RunForm through the static hwnd and form
 * fields, so it sets them before starting the thread. The Set_* exports look the handle up in
 * mapping and forward the value to the form's setters, which queue the change onto the panel
 * thread. Release_Info_Panel aborts that thread, closes the form and removes the entry.
 */
namespace InfoPanel
{
    using RGiesecke.DllExport;
    using System;
    using System.Collections.Concurrent;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// One entry in GUI.mapping per host window handle: the handle, the panel form created for it
    /// and the thread that runs that form's message loop.
    /// </summary>
    class WindowData
    {
        public IntPtr hwnd;
        public GuestForm form = null;
        public Thread thread = null;
    }

    /// <summary>
    /// Panel form built entirely in code: a single-column table holding six status labels and a
    /// link label, whose status text is written through the set_* methods.
    /// </summary>
    public class GuestForm: Form
    {
        private ImageList imageList1;
        System.ComponentModel.IContainer components;
        public IntPtr hwnd;
        private Label ExpertName;
        private Label LicenseStatus;
        private Label AccountNumber;
        private Label AccountBalance;
        private Label AccountLeverage;
        private Label OpenLots;
        private LinkLabel link;

        //Functions imported from User32.dll
        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string msg);
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(
            IntPtr hWnd,           // Window handle
            IntPtr hWndInsertAfter,    // Placement-order handle
            int X,                  // Horizontal position
            int Y,                  // Vertical position
            int cx,                 // Width
            int cy,                 // Height
            uint uFlags);           // Window positioning flags

        /// <summary>
        /// Runs on the caller's thread but creates no window handle; RunForm's first read of
        /// form.Handle creates it on the panel thread, which then owns the form's messages.
        /// </summary>
        public GuestForm(IntPtr hWnd)
        {
            hwnd = hWnd;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Text = "Info Panel";
            this.Icon = Properties.Resources.favicon_tri;

            TableLayoutPanel tlPanel = new TableLayoutPanel();
            tlPanel.Dock = DockStyle.Fill;
        
            // One Font instance shared by all six status labels.
            Font defFont = new Font("Lucida Console", 8, FontStyle.Bold);

            ExpertName = new Label();
            ExpertName.Text = "";
            ExpertName.Font = defFont;
            // AutoSize off together with Dock Fill makes the label fill its table cell, so
            // MiddleCenter centres the text within its row.
            ExpertName.AutoSize = false;
            ExpertName.Dock = DockStyle.Fill;
            ExpertName.TextAlign = ContentAlignment.MiddleCenter;

            LicenseStatus = new Label();
            LicenseStatus.Text = "";
            LicenseStatus.Font = defFont;
            LicenseStatus.AutoSize = false;
            LicenseStatus.Dock = DockStyle.Fill;
            LicenseStatus.TextAlign = ContentAlignment.MiddleCenter;

            AccountNumber = new Label();
            AccountNumber.Text = "";
            AccountNumber.Font = defFont;
            AccountNumber.AutoSize = false;
            AccountNumber.Dock = DockStyle.Fill;
            AccountNumber.TextAlign = ContentAlignment.MiddleCenter;

            AccountBalance = new Label();
            AccountBalance.Text = "";
            AccountBalance.Font = defFont;
            AccountBalance.AutoSize = false;
            AccountBalance.Dock = DockStyle.Fill;
            AccountBalance.TextAlign = ContentAlignment.MiddleCenter;

            AccountLeverage = new Label();
            AccountLeverage.Text = "";
            AccountLeverage.Font = defFont;
            AccountLeverage.AutoSize = false;
            AccountLeverage.Dock = DockStyle.Fill;
            AccountLeverage.TextAlign = ContentAlignment.MiddleCenter;

            OpenLots = new Label();
            OpenLots.Text = "";
            OpenLots.Font = defFont;
            OpenLots.AutoSize = false;
            OpenLots.Dock = DockStyle.Fill;
            OpenLots.TextAlign = ContentAlignment.MiddleCenter;

            link = new LinkLabel();
            link.Text = "http://www.panel-vendor.example";
            link.AutoSize = false;
            link.Dock = DockStyle.Fill;
            link.TextAlign = ContentAlignment.MiddleCenter;
            link.Font = new Font("Arial", 8, FontStyle.Regular);
            link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);

            tlPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            // With one column, Controls.Add fills cells top to bottom in the order added, so the
            // Add calls below set the on-screen order of the seven rows.
            tlPanel.RowCount = 7;
            tlPanel.ColumnCount = 1;
            tlPanel.Controls.Add(ExpertName);
            tlPanel.Controls.Add(LicenseStatus);
            tlPanel.Controls.Add(AccountNumber);
            tlPanel.Controls.Add(AccountBalance);
            tlPanel.Controls.Add(AccountLeverage);
            tlPanel.Controls.Add(OpenLots);
            tlPanel.Controls.Add(link);

            Controls.Add(tlPanel);
        }
        //Open the vendor site
        private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Marks the link as visited so it is drawn in the visited colour, then opens the
            // address with the system's default handler for it.
            link.LinkVisited = true;
            System.Diagnostics.Process.Start("http://www.panel-vendor.example");
        }
        /// <summary>
        /// The set_* methods are called from the terminal's thread, so each marshals the update
        /// onto the form's UI thread with BeginInvoke. The call returns without waiting, and it
        /// needs the form's handle, which exists once Init has returned.
        /// </summary>
        public void set_expert_name(string name)
        {
            ExpertName.BeginInvoke(new Action(() => ExpertName.Text = name));
        }
        public void set_license_status(string status)
        {
            LicenseStatus.BeginInvoke(new Action(() =>
            {
                // Contains is case-sensitive: "License Invalid" turns red, while "invalid key" or
                // an empty string shows green.
                if (status.Contains("Invalid")) LicenseStatus.ForeColor = Color.Red; else LicenseStatus.ForeColor = Color.Green;
                LicenseStatus.Text = status;
            }));
        }
        public void set_account_number(int account)
        {
           // For example account 12345 displays as "Account: 12345".
           AccountNumber.BeginInvoke(new Action(() => AccountNumber.Text = "Account: " + Convert.ToString(account)));
        }
        public void set_account_leverage(int leverage)
        {
           // The argument is the right side of the ratio, so 500 displays as "Leverage = 1:500".
           AccountLeverage.BeginInvoke(new Action(() => AccountLeverage.Text = "Leverage = 1:" + Convert.ToString(leverage)));
        }
        public void set_account_balance(double balance)
        {
            // Convert.ToString formats the double with the current culture, so 1234.5 shows as
            // "Balance: 1234.5" or "Balance: 1234,5" depending on the decimal separator.
            AccountBalance.BeginInvoke(new Action(() => AccountBalance.Text = "Balance: " + Convert.ToString(balance)));
        }
        public void set_open_lots(double volume)
        {
            // The volume is shown as given, unrounded: 0.1 shows as "Open Lots: 0.1".
            OpenLots.BeginInvoke(new Action(() => OpenLots.Text = "Open Lots: " + Convert.ToString(volume)));
        }
    }

    /// <summary>
    /// Holds the exported entry points and the per-window registry; all state is static, so it is
    /// shared by every caller in the process.
    /// </summary>
    class GUI
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to select the window style.
        /// </summary>
        public static int GWL_STYLE = -16;
        /// <summary>
        /// Win32 window style bits; RunForm uses WS_CLIPCHILDREN on the host and WS_CHILD,
        /// WS_CAPTION and WS_MINIMIZEBOX on the panel.
        /// </summary>
        public static uint WS_TILED = 0x00000000,
            WS_CAPTION = 0x00C00000,
            WS_CHILD = 0x40000000,
            WS_BORDER = 0x00800000,
            WS_THICKFRAME = 0x00040000,
            WS_CLIPCHILDREN = 0x02000000,
            WS_SYSMENU = 0x00080000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_MAXIMIZEBOX = 0x00010000,
            WS_POPUP = 0x80000000,
            WS_VISIBLE = 0x10000000,
            WS_TILEDWINDOW = WS_TILED | WS_CAPTION | WS_SYSMENU |
            WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX;
        public static IntPtr HWND_TOPMOST = new IntPtr(-2);

        /// <summary>
        /// Hand-off slots for RunForm, a parameterless ThreadStart; they describe only the most
        /// recent Init, so the Set_* and Release exports find windows through mapping instead.
        /// </summary>
        private static IntPtr hwnd;
        private static GuestForm form = null;
        private static Thread thread = null;
        /// <summary>
        /// Registry keyed by host window handle; a handle already present makes Init_Info_Panel
        /// skip creation, and the Set_* exports ignore handles that are absent.
        /// </summary>
        private static ConcurrentDictionary<IntPtr, WindowData> mapping = new ConcurrentDictionary<IntPtr, WindowData>();
        private static object locker = new object();
        public static Mutex mutex = new Mutex();

        //Functions imported from User32.dll
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
        [DllImport("user32.dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(
            IntPtr hWnd,           // Window handle
            IntPtr hWndInsertAfter,    // Placement-order handle
            int X,                  // Horizontal position
            int Y,                  // Vertical position
            int cx,                 // Width
            int cy,                 // Height
            uint uFlags);           // Window positioning flags
        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string msg);
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        //Show our form
        public static void RunForm()
        {
            // This chart's hwnd and form, read before Init lets another chart overwrite the statics.
            IntPtr hwnd = GUI.hwnd;
            GuestForm form = GUI.form;
            // Adds WS_CLIPCHILDREN to the host's existing style while keeping its other bits, so
            // the host's painting leaves out the area covered by the embedded panel.
            uint dwStyle = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, dwStyle | WS_CLIPCHILDREN);
            // Reading form.Handle creates the form's window on this thread; SetParent then makes
            // the host window its parent.
            SetParent(form.Handle, hwnd);
            // Replaces the panel's style outright rather than adding bits, leaving a child window
            // with a caption and a minimise box.
            SetWindowLong(form.Handle, GWL_STYLE, WS_CHILD | WS_CAPTION | WS_MINIMIZEBOX);
            // Because the panel is now a child, 16,24 is relative to the host's client area; the
            // panel is sized 140 by 200 pixels.
            SetWindowPos(form.Handle, HWND_TOPMOST, 16, 24, 140, 200, 0x0064);
            form.Show();
            // Runs this thread's message loop until the form closes; the setters' BeginInvoke
            // calls are dispatched from this loop.
            Application.Run(form);
        }
        //Create form in new thread and send a message "MetaTrader4_Internal_Message"
        //This is the installation of our form
        [DllExport("Init_Info_Panel", CallingConvention = CallingConvention.StdCall)]
        static int Init_Info_Panel(IntPtr hWnd)
        {
            try
            {
                // Holding the lock keeps the static hwnd and form fields from being overwritten by
                // another chart before this chart's thread has read them.
                Monitor.Enter(locker);
                // The one-second wait happens while holding the lock, so three concurrent Init
                // calls take at least three seconds to pass through.
                Thread.Sleep(1000);
                WindowData data;
                // A handle already in mapping skips creation and the call only re-posts the
                // message, so calling Init twice for one window keeps the first form.
                if (!mapping.TryGetValue(hWnd, out data))
                {
                    hwnd = hWnd;
                    data = new WindowData
                    {
                        hwnd = hWnd,
                        thread = new Thread(new ThreadStart(GUI.RunForm)),
                        form = new GuestForm(hWnd)
                    };
                    // Set before thread.Start so RunForm, reading them on the new thread, sees
                    // this window's values.
                    form = data.form;
                    thread = data.thread;
                    // The handle was just found absent and other Init calls are held off by the
                    // lock, so this add succeeds.
                    mapping.TryAdd(hWnd, data);
                    thread.Start();
                    // The setters' BeginInvoke needs the form's handle, which RunForm creates.
                    while (!form.IsHandleCreated && thread.IsAlive) Thread.Sleep(10);
                }
                Monitor.Exit(locker);
                // Posts rather than sends, so Init returns without waiting for the host to handle
                // the message; RegisterWindowMessage returns the same id for the same name on
                // every call.
                PostMessage(hWnd, RegisterWindowMessage("MetaTrader4_Internal_Message"), 2, 1);
            }
            catch (Exception e)
            {
                // Errors are shown in a modal box on the calling thread instead of being reported
                // through the result.
                MessageBox.Show("Exception: " + e);
            }
            // Returns 0 whether or not creation succeeded.
            return (0);
        }
        //Release form if Mql call it.
        [DllExport("Release_Info_Panel", CallingConvention = CallingConvention.StdCall)]
        static int Release_Info_Panel(IntPtr hWnd)
        {
            WindowData data;
            // Unknown handles are ignored, so Release on a window never initialised, or already
            // released, does nothing.
            if (mapping.TryGetValue(hWnd, out data))
            {
                if (data.thread != null) data.thread.Abort();
                Thread.Sleep(1000);
                data.form.Close();
                // Removing the entry lets a later Init for the same handle create a fresh form and
                // thread.
                mapping.TryRemove(hWnd, out data);
            }
            return (0);
        }
        [DllExport("Set_Expert_name", CallingConvention = CallingConvention.StdCall)]
        static void Set_Expert_name(IntPtr hWnd, String text)
        {
            // This is the only Set_* export that catches exceptions and shows them; the others let
            // them pass back to the caller.
            try
            {
                WindowData data;
                if (mapping.TryGetValue(hWnd, out data)) //we try to find specific combination of window+thread
                {
                    // Returns at once; the label changes when the panel thread's message loop runs
                    // the queued update.
                    if (data.form != null) data.form.set_expert_name(text);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        [DllExport("Set_License_Status", CallingConvention = CallingConvention.StdCall)]
        static void Set_License_Status(IntPtr hWnd, String status)
        {
            WindowData data;
            // An unknown handle or a missing form drops the status silently.
            if (mapping.TryGetValue(hWnd, out data)) //we try to find specific combination of window+thread
            {
                if (data.form != null) data.form.set_license_status(status);
            }
        }
        [DllExport("Set_Leverage", CallingConvention = CallingConvention.StdCall)]
        static void Set_Leverage(IntPtr hWnd, int leverage)
        {
            WindowData data;
            // An unknown handle or a missing form drops the value silently.
            if (mapping.TryGetValue(hWnd, out data)) //we try to find specific combination of window+thread
            {
                if (data.form != null) data.form.set_account_leverage(leverage);
            }
        }
        [DllExport("Set_Open_Lots", CallingConvention = CallingConvention.StdCall)]
        static void Set_Open_Lots(IntPtr hWnd, double volume)
        {
            WindowData data;
            // Same lookup as the other setters; nothing happens for a handle Init has not
            // registered.
            if (mapping.TryGetValue(hWnd, out data)) //we try to find specific combination of window+thread
            {
                if (data.form != null) data.form.set_open_lots(volume);
            }
        }
        [DllExport("Set_Account_Balance", CallingConvention = CallingConvention.StdCall)]
        static void Set_Account_Balance(IntPtr hWnd, double balance)
        {
            WindowData data;
            // Same lookup as the other setters; nothing happens for a handle Init has not
            // registered.
            if (mapping.TryGetValue(hWnd, out data)) //we try to find specific combination of window+thread
            {
                if (data.form != null) data.form.set_account_balance(balance);
            }
        }
        [DllExport("Set_Account_Number", CallingConvention = CallingConvention.StdCall)]
        static void Set_Account_Number(IntPtr hWnd, int account)
        {
            WindowData data;
            // Same lookup as the other setters; nothing happens for a handle Init has not
            // registered.
            if (mapping.TryGetValue(hWnd, out data)) //we try to find specific combination of window+thread
            {
                if (data.form != null) data.form.set_account_number(account);
            }
        }
    }
}
