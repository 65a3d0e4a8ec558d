// Stands in for the trading terminal that loads InfoPanel.dll. It opens a window for each chart that
// standard input names, and calls the DLL's entry points as an expert on that chart does, one line a
// tick: "<chart> <entry point> [argument]", e.g. "EURUSD Set_Account_Balance 1234.5".
namespace Terminal
{
    using InfoPanel;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// A chart window. It prints each MetaTrader4_Internal_Message that it receives.
    /// </summary>
    public class Chart : Form
    {
        static readonly uint InternalMessage = GuestForm.RegisterWindowMessage("MetaTrader4_Internal_Message");
        static int opened = 0;
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

        Chart(string name)
        {
            Text = name;
            BackColor = Color.White;
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(opened++ * 320, 0, 300, 260);
        }

        /// <summary>
        /// Opens the chart's window on a thread that runs its message loop, and returns once it is
        /// shown.
        /// </summary>
        public static Chart Open(string name)
        {
            Chart chart = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                chart = new Chart(name);
                chart.Shown += (sender, e) => shown.Set();
                Application.Run(chart);
            });
            thread.IsBackground = true;
            thread.Start();
            shown.WaitOne();
            return chart;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)InternalMessage)
            {
                string line = Text + ": MetaTrader4_Internal_Message " + m.WParam + " " + m.LParam;
                Received.Enqueue(line);
                Console.WriteLine(line);
            }
            base.WndProc(ref m);
        }
    }

    public static class Expert
    {
        /// <summary>
        /// Finds the method that InfoPanel.dll's DllExport mark exports under this name, the part
        /// that a native DLL's export table plays.
        /// </summary>
        public static MethodInfo Export(string name)
        {
            foreach (Type type in typeof(GuestForm).Assembly.GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (object mark in method.GetCustomAttributes(false))
                        if (mark.GetType().FullName == "RGiesecke.DllExport.DllExportAttribute"
                            && (string)mark.GetType().GetProperty("ExportName").GetValue(mark) == name)
                            return method;
            throw new EntryPointNotFoundException(name);
        }

        /// <summary>
        /// Calls the entry point with the chart's handle and the argument converted to the type of
        /// its parameter.
        /// </summary>
        public static object Call(string entryPoint, IntPtr hWnd, string argument)
        {
            MethodInfo method = Export(entryPoint);
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = { hWnd };
            if (parameters.Length > 1)
                arguments = new object[] { hWnd, Convert.ChangeType(argument, parameters[1].ParameterType, CultureInfo.InvariantCulture) };
            return method.Invoke(null, arguments);
        }

        static void Main()
        {
            Dictionary<string, Chart> charts = new Dictionary<string, Chart>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 3);
                if (words.Length < 2)
                {
                    Console.Error.WriteLine("expected <chart> <entry point> [argument]: " + line);
                    continue;
                }
                Chart chart;
                if (!charts.TryGetValue(words[0], out chart)) charts.Add(words[0], chart = Chart.Open(words[0]));
                try
                {
                    Call(words[1], chart.Handle, words.Length > 2 ? words[2] : "");
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(line + ": " + (e.InnerException ?? e).Message);
                }
                Thread.Sleep(500);
            }
            // Ending the process closes the charts with the panels in them, whose threads would
            // otherwise keep it alive.
            Environment.Exit(0);
        }
    }
}
