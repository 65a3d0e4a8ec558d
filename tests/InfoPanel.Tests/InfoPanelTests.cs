namespace InfoPanel.Tests
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Terminal;
    using Xunit;

    /// <summary>
    /// Each test plays an expert: it opens a chart window of the example terminal and calls
    /// InfoPanel's entry points by their export names with that chart's handle.
    /// </summary>
    public class InfoPanelTests
    {
        static int opened = 0;

        static Chart Open()
        {
            return Chart.Open("Chart" + Interlocked.Increment(ref opened));
        }

        static object Call(Chart chart, string entryPoint, string argument = "")
        {
            return Expert.Call(entryPoint, chart.Handle, argument);
        }

        // Waits up to five seconds for the condition, and returns it.
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        // The chart's panels: the GuestForms whose hwnd is the chart's handle.
        static GuestForm[] Panels(Chart chart)
        {
            return Application.OpenForms.OfType<GuestForm>().Where(form => form.hwnd == chart.Handle).ToArray();
        }

        // Attaches a panel to the chart and returns it once its message loop runs, as an expert's
        // later ticks find it.
        static GuestForm Attach(Chart chart)
        {
            GuestForm[] before = Panels(chart);
            GuestForm panel = null;
            Assert.Equal(0, Call(chart, "Init_Info_Panel"));
            Assert.True(WaitFor(() => (panel = Panels(chart).Except(before).FirstOrDefault()) != null));
            panel.Invoke(new Action(() => { }));
            return panel;
        }

        // One of the panel's private controls.
        static T Field<T>(GuestForm panel, string name)
        {
            return (T)typeof(GuestForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        }

        // One of the panel's labels, once the updates queued before it have run.
        static Label Shown(GuestForm panel, string label)
        {
            panel.Invoke(new Action(() => { }));
            return Field<Label>(panel, label);
        }

        // Whether the chart receives MetaTrader4_Internal_Message with 2 and 1 this many times.
        static bool Received(Chart chart, int count)
        {
            return WaitFor(() => chart.Received.Count(line => line == chart.Text + ": MetaTrader4_Internal_Message 2 1") == count);
        }

        // The panel stands at the chart's (16,24), 140x200.
        static void AssertEmbedded(GuestForm panel, Chart chart)
        {
            Point origin = chart.PointToScreen(new Point(16, 24));
            WaitFor(() => panel.PointToScreen(Point.Empty) == origin && panel.Size == new Size(140, 200));
            Assert.Equal(origin, panel.PointToScreen(Point.Empty));
            Assert.Equal(new Size(140, 200), panel.Size);
        }

        [Fact]
        public void Init_EmbedsAPanelInTheChart_AndPostsTheMessage()
        {
            Chart chart = Open();
            GuestForm panel = Attach(chart);
            AssertEmbedded(panel, chart);
            Assert.True(Received(chart, 1));
        }

        [Fact]
        public void Init_Again_BuildsNoSecondPanel_ButPostsTheMessageAgain()
        {
            Chart chart = Open();
            Attach(chart);
            Assert.Equal(0, Call(chart, "Init_Info_Panel"));
            Assert.True(Received(chart, 2));
            Thread.Sleep(300);
            Assert.Single(Panels(chart));
        }

        [Fact]
        public void Init_OnTwoCharts_GivesEachItsOwnPanel()
        {
            Chart first = Open(), second = Open();
            GuestForm firstPanel = Attach(first), secondPanel = Attach(second);
            AssertEmbedded(firstPanel, first);
            AssertEmbedded(secondPanel, second);
            Assert.True(Received(first, 1) && Received(second, 1));
        }

        [Fact]
        public void ExpertNameAndLicenseStatus_AreShown()
        {
            Chart chart = Open();
            GuestForm panel = Attach(chart);
            Call(chart, "Set_Expert_name", "Scalper v2");
            Call(chart, "Set_License_Status", "Invalid licence");
            Assert.Equal("Scalper v2", Shown(panel, "ExpertName").Text);
            Assert.Equal("Invalid licence", Shown(panel, "LicenseStatus").Text);
            Assert.Equal(Color.Red, Shown(panel, "LicenseStatus").ForeColor);
        }

        [Fact]
        public void LicenseStatus_IsGreenUnlessItContainsInvalid()
        {
            Chart chart = Open();
            GuestForm panel = Attach(chart);
            Call(chart, "Set_License_Status", "Valid");
            Assert.Equal(Color.Green, Shown(panel, "LicenseStatus").ForeColor);
            // The match is case-sensitive, and an empty status is green too.
            Call(chart, "Set_License_Status", "invalid");
            Assert.Equal(Color.Green, Shown(panel, "LicenseStatus").ForeColor);
            Call(chart, "Set_License_Status", "");
            Assert.Equal(Color.Green, Shown(panel, "LicenseStatus").ForeColor);
            Assert.Equal("", Shown(panel, "LicenseStatus").Text);
        }

        [Fact]
        public void AccountFigures_AreShownAsFormatted()
        {
            Chart chart = Open();
            // An expert may fill the panel in right after Init, in the same call of its own.
            Assert.Equal(0, Call(chart, "Init_Info_Panel"));
            Call(chart, "Set_Account_Number", "123456");
            GuestForm panel = null;
            Assert.True(WaitFor(() => (panel = Panels(chart).SingleOrDefault()) != null));
            Call(chart, "Set_Account_Balance", "1234.5");
            Call(chart, "Set_Leverage", "100");
            Call(chart, "Set_Open_Lots", "0.3");
            Assert.Equal("Account: 123456", Shown(panel, "AccountNumber").Text);
            Assert.Equal("Balance: 1234.5", Shown(panel, "AccountBalance").Text);
            Assert.Equal("Leverage = 1:100", Shown(panel, "AccountLeverage").Text);
            Assert.Equal("Open Lots: 0.3", Shown(panel, "OpenLots").Text);
        }

        [Fact]
        public void ChartWithoutPanel_SettersAndReleaseDoNothing()
        {
            Chart chart = Open();
            Call(chart, "Set_Expert_name", "Scalper v2");
            Call(chart, "Set_License_Status", "Valid");
            Call(chart, "Set_Account_Number", "123456");
            Call(chart, "Set_Account_Balance", "1234.5");
            Call(chart, "Set_Leverage", "100");
            Call(chart, "Set_Open_Lots", "0.3");
            Assert.Equal(0, Call(chart, "Release_Info_Panel"));
            Assert.Empty(Panels(chart));
        }

        [Fact]
        public void Release_ForgetsTheChart_AndInitBuildsANewPanel()
        {
            Chart chart = Open();
            GuestForm released = Attach(chart);
            Call(chart, "Set_Account_Number", "1");
            Assert.Equal("Account: 1", Shown(released, "AccountNumber").Text);
            // Release comes on a later tick: aborted inside a WndProc, Mono's panel thread would
            // close every form of the process.
            Thread.Sleep(500);
            Assert.Equal(0, Call(chart, "Release_Info_Panel"));
            Call(chart, "Set_Account_Number", "2");
            Thread.Sleep(300);
            Assert.Equal("Account: 1", Field<Label>(released, "AccountNumber").Text);
            GuestForm renewed = Attach(chart);
            Assert.NotSame(released, renewed);
            Call(chart, "Set_Account_Number", "3");
            Assert.Equal("Account: 3", Shown(renewed, "AccountNumber").Text);
        }

        [Fact]
        public void ClickingTheLink_MarksItVisited_AndOpensTheVendorSite()
        {
            GuestForm panel = Attach(Open());
            LinkLabel link = Field<LinkLabel>(panel, "link");
            MethodInfo onLinkClicked = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
            Exception error = Record.Exception(() => panel.Invoke(new Action(() =>
                onLinkClicked.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }))));
            while (error is TargetInvocationException) error = error.InnerException;
            // Mono 6.8's Process.Start cannot open a URL and throws Win32Exception (mono/mono#19836);
            // Windows opens the default browser.
            if (Type.GetType("Mono.Runtime") != null || error != null)
            {
                Assert.IsType<Win32Exception>(error);
                Assert.Contains("System.Diagnostics.Process.Start", error.StackTrace);
            }
            Assert.True(link.LinkVisited);
        }
    }
}
