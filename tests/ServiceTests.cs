using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Common;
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
                Assert.True(Wait.Result(remoting.Login("ivanov", "1111")));
                Assert.Equal("Вы не можете работать с этим заказом", Assert.Throws<Exception>(() => Wait.Result(remoting.GetOrder(999))).Message);
                Wait.Until(() => announced == 3);
                Assert.Equal(service.Id, ProcessHelper.GetProcessByName("TaxiService.exe").Id);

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
        public void ACallToAStoppedServiceTimesOut()
        {
            Remoting remoting = new Remoting("probe", "stopped");
            Deferred call = remoting.SendCommand("Recover");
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
            Assert.Null(ProcessHelper.SearchFile(Assembly.GetExecutingAssembly(), "probe.txt", new[] { @"..\none" }));
        }
    }
}
