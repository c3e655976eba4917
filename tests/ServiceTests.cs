/*
 * Runs the terminal's Remoting client and the MainFormAlt diagnostic screen against a real
 * TaxiService.exe process found next to the test assembly, and checks ProcessHelper's file search.
 * The constructor resets the shared dispatch data before each test, since xUnit builds a new
 * instance for each test. Each test that starts the service kills it in a finally block, so a
 * failed assertion does not leave the process running for the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Common;
using TaxiTerminal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The terminal's side of Remoting against TaxiService.exe, started as MainForm starts it.
    /// </summary>
    [Collection("dispatch")]
    public class ServiceTests
    {
        public ServiceTests(DispatchFixture dispatch)
        {
            dispatch.Reset();
        }

        [Fact]
        public void CallsAndEventsCrossToTheService()
        {
            Process service = ProcessHelper.Execute(ProcessHelper.SearchFile(Assembly.GetExecutingAssembly(), "TaxiService.exe", new string[0]));
            Remoting remoting = new Remoting("client", "service");
            int announced = 0;
            remoting.onOrdersAdded = orders => announced += orders.Length;
            try
            {
                // The expected results depend on the reset dispatch data, including the 3 orders
                // that must arrive through onOrdersAdded.
                Assert.True(Wait.Result(remoting.Login("ivanov", "1111")));
                Assert.Equal("Вы не можете работать с этим заказом", Assert.Throws<Exception>(() => Wait.Result(remoting.GetOrder(999))).Message);
                Wait.Until(() => announced == 3);
                Assert.Equal(service.Id, ProcessHelper.GetProcessByName("TaxiService.exe").Id);

                // Close is sent as a command; the process must then exit within 10 seconds, and no
                // process by that name may remain.
                Wait.Done(remoting.SendCommand("Close"));
                Assert.True(service.WaitForExit(10000));
                Assert.Null(ProcessHelper.GetProcessByName("TaxiService.exe"));
            }
            finally
            {
                if (!service.HasExited)
                {
                    service.Kill();
                }
                remoting.Close();
            }
        }

        [Fact]
        public void TheDiagnosticScreenFindsTheServiceStartedAgain()
        {
            string path = ProcessHelper.SearchFile(Assembly.GetExecutingAssembly(), "TaxiService.exe", new string[0]);
            Process service = ProcessHelper.Execute(path);
            using (MainFormAlt form = new MainFormAlt())
            {
                Label label = (Label)typeof(MainFormAlt).GetField("processValueLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Func<string> tick = () =>
                {
                    // timer_Tick is invoked directly and followed by DoEvents, so the label
                    // updates without waiting for the form's own timer.
                    typeof(MainFormAlt).GetMethod("timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                    Application.DoEvents();
                    return label.Text;
                };
                form.Show();
                try
                {
                    Wait.Until(() => tick() == "Работает");
                    service.Kill();
                    service.WaitForExit();
                    Assert.Equal("Завершен", tick());

                    // A new process is started, and the screen must show it as running again after
                    // further ticks.
                    service = ProcessHelper.Execute(path);
                    Wait.Until(() => tick() == "Работает");
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void ACallToAStoppedServiceTimesOut()
        {
            Remoting remoting = new Remoting("probe", "stopped");
            Deferred call = remoting.SendCommand("Recover");
            // Nothing serves the "stopped" side here, so the short timeout makes Wait.Done throw
            // TimeoutException.
            call.Timeout = 300;
            Assert.Throws<TimeoutException>(() => Wait.Done(call));
            remoting.Close();
        }

        [Fact]
        public void SearchFileTriesTheRelativeFolders()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "probe.txt"), "");
            Assert.Equal(Path.Combine(folder, "sub", "probe.txt"),
                ProcessHelper.SearchFile(Assembly.GetExecutingAssembly(), "probe.txt", new[] { @"..\none", @"..\" + Path.GetFileName(folder) + @"\sub" }));
            // With no listed folder holding the file, SearchFile returns null.
            Assert.Null(ProcessHelper.SearchFile(Assembly.GetExecutingAssembly(), "probe.txt", new[] { @"..\none" }));
        }
    }
}
