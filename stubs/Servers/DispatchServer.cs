// Stand-in for the taxi service's dispatch web server. It serves the terminal's protocol (form
// POSTs, XML answers) from a data file of users and orders, which it reads anew on each request
// and into which it writes the statuses that drivers set and their last positions.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace StandIns
{
    public class DispatchServer
    {
        private const int Finished = 5, Canceled = 6;

        private string dataFile;
        private HttpListener listener = new HttpListener();
        private Dictionary<string, string> sessions = new Dictionary<string, string>();

        public DispatchServer(string dataFile, int port)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
        }

        /// <summary>
        /// Answers one request at a time until Stop.
        /// </summary>
        public void Run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                string answer;
                try
                {
                    NameValueCollection form;
                    using (StreamReader body = new StreamReader(context.Request.InputStream))
                    {
                        form = HttpUtility.ParseQueryString(body.ReadToEnd());
                    }
                    answer = context.Request.Url.AbsolutePath.EndsWith("login.php") ? Login(form) : Order(form);
                }
                catch (Exception exception)
                {
                    answer = Error(exception.Message);
                }
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Stop()
        {
            listener.Stop();
        }

        private static string Error(string text)
        {
            return "<error>" + System.Security.SecurityElement.Escape(text) + "</error>";
        }

        private string Login(NameValueCollection form)
        {
            XmlDocument data = Load();
            foreach (XmlElement user in data.SelectNodes("/dispatch/user"))
            {
                if (user.GetAttribute("login") == form["login"] && user.GetAttribute("pass") == form["pass"])
                {
                    string sid = Guid.NewGuid().ToString("N");
                    sessions[sid] = form["login"];
                    return "<session sid=\"" + sid + "\"/>";
                }
            }
            return Error("Неверный логин или пароль");
        }

        /// <summary>
        /// With an id, a status change; without, the feed: the orders that are free or this
        /// driver's, but for the finished and canceled ones.
        /// </summary>
        private string Order(NameValueCollection form)
        {
            string driver;
            if (form["sid"] == null || !sessions.TryGetValue(form["sid"], out driver))
            {
                return Error("Сессия не найдена");
            }
            XmlDocument data = Load();
            if (form["id"] == null)
            {
                XmlElement user = (XmlElement)data.SelectSingleNode("/dispatch/user[@login='" + driver + "']");
                user.SetAttribute("latitude", form["latitude"]);
                user.SetAttribute("longitude", form["longitude"]);
                data.Save(dataFile);

                StringBuilder feed = new StringBuilder("<orders>");
                foreach (XmlElement order in data.SelectNodes("/dispatch/order"))
                {
                    int status = Status(order);
                    if (status != Finished && status != Canceled && HeldBy(order, driver))
                    {
                        XmlElement copy = (XmlElement)order.CloneNode(false);
                        copy.RemoveAttribute("driver");
                        feed.Append(copy.OuterXml);
                    }
                }
                return feed.Append("</orders>").ToString();
            }

            XmlElement changed = (XmlElement)data.SelectSingleNode("/dispatch/order[@id='" + int.Parse(form["id"]) + "']");
            if (changed == null || Status(changed) == Finished || Status(changed) == Canceled)
            {
                return Error("Заказ не найден");
            }
            if (!HeldBy(changed, driver))
            {
                return Error("Заказ принят другим водителем");
            }
            changed.SetAttribute("status", form["status"]);
            changed.SetAttribute("driver", driver);
            if (form["status"] == "1")
            {
                changed.SetAttribute("driveUp", form["driveUp"]);
            }
            data.Save(dataFile);
            return "<ok/>";
        }

        private static int Status(XmlElement order)
        {
            return order.HasAttribute("status") ? int.Parse(order.GetAttribute("status")) : 0;
        }

        /// <summary>
        /// A free order is anybody's.
        /// </summary>
        private static bool HeldBy(XmlElement order, string driver)
        {
            return Status(order) == 0 || order.GetAttribute("driver") == "" || order.GetAttribute("driver") == driver;
        }

        private XmlDocument Load()
        {
            XmlDocument data = new XmlDocument();
            data.Load(dataFile);
            return data;
        }
    }
}
