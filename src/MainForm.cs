/*
 * Main window of a taxi terminal: it shows a list of orders that a client singleton pushes in, and
 * opens a detail form for the order the user picks. The constructor reads the config to choose a
 * local or a remoting client. In remoting mode it also starts a thread that keeps an external
 * service process running. Next it shows the login dialog, then subscribes the add/remove order
 * callbacks. Those callbacks run their UI work on the form's thread, and they keep the `rows` map,
 * the list's data rows and `Client.CurrentOrder` consistent. Exit stops the monitor thread, sends
 * "Close" and then shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using Common;
using static Common.Remoting;
using NLog;

namespace TaxiTerminal
{
    /// <summary>
    /// Parameterless delegate that wraps the lambdas passed to Invoke and BeginInvoke.
    /// </summary>
    public delegate void MethodInvoke();

    public class MainForm : Form
    {
        private Logger logger = LogManager.GetLogger("TaxiTerminal.MainForm");

        private DetailForm detailForm;
        private LoginForm loginForm;
        private String pathToService;
        private Process serviceProcess;
        private Thread serviceMonitorThread;
        /// <summary>
        /// Set only by Exit; the monitor loop checks it once per second and ends when it becomes
        /// true.
        /// </summary>
        private Boolean stopMonitorService;

        /// <summary>
        /// Maps each order id to its list row, so HandleOrdersRemoved can find the row to delete;
        /// Dictionary.Add throws if the same id arrives twice.
        /// </summary>
        private Dictionary<int, Resco.Controls.AdvancedList.Row> rows = new Dictionary<int, Resco.Controls.AdvancedList.Row>();
        private Dictionary<String, Sound> sounds = new Dictionary<string, Sound>(1);
        private Dictionary<string, MethodInvoke> invokation = new Dictionary<string, MethodInvoke>(10);
        /// <summary>
        /// Set by MouseDown and cleared by both row handlers, so RowSelect only opens an order when
        /// a mouse press came first.
        /// </summary>
        private Boolean mouseDown = false;
        /// <summary>
        /// Blocks a second GetOrder request while one is pending; cleared in GetOrderCallback or in
        /// the error callback.
        /// </summary>
        private Boolean orderSelected = false;
        private Configuration config = null;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel ordersPanel;
        private Resco.Controls.AdvancedList.AdvancedList orderList;
        private System.Windows.Forms.Button exitBtn;
        private Resco.Controls.AdvancedList.RowTemplate rowTemplate1;
        private Resco.Controls.AdvancedList.TextCell textCell1;
        private Resco.Controls.AdvancedList.TextCell textCell2;
        private Resco.Controls.AdvancedList.TextCell textCell3;
        private Resco.Controls.AdvancedList.RowTemplate rowTemplate2;
        private Resco.Controls.AdvancedList.TextCell textCell4;
        private Resco.Controls.AdvancedList.TextCell textCell5;
        private Resco.Controls.AdvancedList.TextCell textCell6;
        private Resco.Controls.AdvancedList.RowTemplate rowTemplate3;
        private Resco.Controls.AdvancedList.TextCell textCell7;
        private Resco.Controls.AdvancedList.TextCell textCell8;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell1;
        private Resco.Controls.AdvancedList.ButtonCell buttonCell2;
        private Resco.Controls.AdvancedList.TextCell textCell9;
        private Resco.Controls.AdvancedList.TextCell textCell10;
        private System.Windows.Forms.Label noOrdersLabel;

        public MainForm()
        {
            InitializeComponent();

            detailForm = new DetailForm();
            loginForm = new LoginForm();

            config = Configuration.GetInstance();

            // Only a parsed config whose client type is "local" selects the local client; every
            // other case, an unparsed config included, uses remoting plus the service monitor.
            if (config.IsParsed &&
                config.SelectSingleNode("/config/client").Attributes["type"].Value == "local"
            )
            {
                ClientToLocal.GetInstance();
            }
            else
            {
                ClientToRemoting.GetInstance();
                StartMonitorService();
            }


            DialogResult dlg = loginForm.ShowDialog();
            // Exit finishes asynchronously, so after a cancelled login the constructor still loads
            // the sound and attaches the handlers.
            if (dlg != DialogResult.OK)
            {
                Exit();
            }

            // The Replace strips a "file:\\" prefix from the assembly's directory path, so the wav
            // file is loaded from the folder that holds the executable.
            sounds.Add("incoming order", new Sound(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:\\", "") + "\\incoming_order.wav"));

            Client.GetInstance().onOrdersAdded = HandleOrdersAdded;
            Client.GetInstance().onOrdersRemoved = HandleOrdersRemoved;
        }

        private void HandleOrdersAdded(Order[] orders)
        {
            // Invoke is synchronous, so the caller of onOrdersAdded waits until the list has been
            // updated.
            Invoke(new MethodInvoke(() =>
            {
                // The sound plays at most once per batch, and only when there is no current order
                // or the current one is OVERDUE or FREE.
                if (Client.GetInstance().CurrentOrder == null ||
                    Client.GetInstance().CurrentOrder.Status == OrderStatus.OVERDUE ||
                    Client.GetInstance().CurrentOrder.Status == OrderStatus.FREE
                )
                {
                    sounds["incoming order"].Play();
                }

                foreach (Order order in orders)
                {
                    Resco.Controls.AdvancedList.Row row =
                        new Resco.Controls.AdvancedList.Row(0, 1, 3);

                    // Columns 0, 1 and 2 feed the Address, Destination and Time cells through
                    // their ColumnIndex settings in InitializeComponent.
                    row[0] = order.address;
                    row[1] = order.destination;
                    row[2] = order.time.ToString("t");

                    // The order id stored in Tag is cast back to int by the row handlers when they
                    // request the order.
                    row.Tag = order.id;
                    rows.Add(order.id, row);
                    orderList.DataRows.Add(row);

                    // An order in an active status becomes the current order; if a batch holds
                    // several, the last one wins.
                    if (order.status == OrderStatus.ACCEPTED
                        || order.status == OrderStatus.AT_PLACE
                        || order.status == OrderStatus.CLIENT_ONBOARD
                        || order.status == OrderStatus.MOVING
                    )
                    {
                        Client.GetInstance().CurrentOrder = order;
                    }
                }

                // Hidden after every batch, even an empty one.
                noOrdersLabel.Visible = false;
            }));
        }

        private void HandleOrdersRemoved(int[] ids)
        {
            BeginInvoke(new MethodInvoke(() =>
            {
                foreach (int id in ids)
                {
                    // Ids with no matching row are skipped for the list, but they are still
                    // checked against the current order.
                    if (rows.ContainsKey(id))
                    {
                        orderList.DataRows.Remove(rows[id]);
                        rows.Remove(id);
                    }

                    if (Client.GetInstance().CurrentOrder != null &&
                        Client.GetInstance().CurrentOrder.id == id
                    )
                    {
                        Client.GetInstance().CurrentOrder = null;
                    }
                }

                // The "no orders" label returns only when no rows are left.
                if (rows.Count == 0)
                {
                    noOrdersLabel.Visible = true;
                }
            }));
        }

        private void GetOrderCallback(Order order)
        {
            // Reset before the form is shown, so another order can be requested while this one is
            // still opening.
            orderSelected = false;

            BeginInvoke(new MethodInvoke(() =>
            {
                detailForm.Order = order;
                detailForm.Show();
            }));
        }

        private void StartMonitorService()
        {
            pathToService = ProcessHelper.SearchFile(Assembly.GetExecutingAssembly(), "TaxiService.exe", new string[] { @"..\TaxiService" });
            // A service that is already running is reused, and it gets "Logout" and a blocking
            // wait; otherwise a new process is started from the path that was found.
            serviceProcess = ProcessHelper.GetProcessByName("TaxiService.exe");

            if (serviceProcess == null)
            {
                serviceProcess = ProcessHelper.Execute(pathToService);
            }
            else
            {
                Client.GetInstance().SendCommand("Logout").Wait();
            }

            // The monitor thread starts before the login dialog opens.
            serviceMonitorThread = new Thread(new ThreadStart(MonitorService));
            serviceMonitorThread.Start();
        }

        private void MonitorService()
        {
            while (!stopMonitorService)
            {
                try
                {
                    serviceProcess.Refresh();

                    // The process counts as dead if it has exited, or if it has a main window and
                    // is not responding; it is killed only in the second case.
                    if ((serviceProcess.HasExited == true) || (serviceProcess.Responding == false && serviceProcess.MainWindowHandle != IntPtr.Zero))
                    {
                        if (serviceProcess.Responding == false)
                        {
                            serviceProcess.Kill();
                        }

                        serviceProcess.Dispose();
                        serviceProcess = null;
                    }
                }
                catch(Exception e)
                {
                    // Any failure while querying the process is treated as a dead process, so the
                    // block below restarts it.
                    logger.Debug("Exception thrown getting service process info {0}", e);
                    serviceProcess.Dispose();
                    serviceProcess = null;
                }

                if (serviceProcess == null)
                {
                    logger.Debug("Service process is down, recovering ...");

                    // Recovery starts a new process, recreates the remoting queues and sends
                    // "Recover", blocking until the command finishes.
                    serviceProcess = ProcessHelper.Execute(pathToService);
                    ((ClientToRemoting)Client.GetInstance()).Remoting.RecreateQueues();

                    Client.GetInstance().SendCommand("Recover").Wait();
                }

                // Polls about once per second.
                Thread.Sleep(1000);
            }
        }

        private void Exit()
        {
            stopMonitorService = true;

            if (serviceMonitorThread != null)
            {
                // Waits at most 1500 ms for the monitor thread, a little longer than one sleep; a
                // recovery that is still running can outlast this wait.
                serviceMonitorThread.Join(1500);
            }

            try
            {
                detailForm.Close();
                loginForm.Close();
            }
            catch { }

            Deferred def = Client.GetInstance().SendCommand("Close");
            // The callback and error branches do the same thing, so the app closes whether "Close"
            // succeeds, fails or times out.
            def.Timeout = 1000;
            def.AddCallback(
                () =>
                {
                    BeginInvoke(new MethodInvoke(() =>
                    {
                        Client.GetInstance().Close();
                        Close();
                        Application.Exit();
                    }));
                },
                (Exception exception) =>
                {
                    BeginInvoke(new MethodInvoke(() =>
                    {
                        Client.GetInstance().Close();
                        Close();
                        Application.Exit();
                    }));
                }
            );
        }

        private void exitBtn_Click(object sender, EventArgs e)
        {
            // Disabled so that repeated clicks cannot start Exit more than once.
            exitBtn.Enabled = false;
            Exit();
        }

        private void orderList_RowSelect(object sender, Resco.Controls.AdvancedList.RowEventArgs e)
        {
            // Fires only after a mouse press; a selection without one just clears mouseDown.
            if (!orderSelected && mouseDown == true)
            {
                orderSelected = true;

                Client.GetInstance().GetOrder((int)e.DataRow.Tag)
                .AddCallback(GetOrderCallback, (Exception exception) =>
                {
                    orderSelected = false;
                });
            }

            mouseDown = false;
        }

        private void orderList_CellClick(object sender, Resco.Controls.AdvancedList.CellEventArgs e)
        {
            // Clears mouseDown so that a RowSelect raised by the same click does not send a second
            // request.
            mouseDown = false;

            if (!orderSelected)
            {
                orderSelected = true;

                Client.GetInstance().GetOrder((int)e.DataRow.Tag)
                .AddCallback(GetOrderCallback, (Exception exception) =>
                {
                    orderSelected = false;
                });
            }
        }

        private void orderList_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDown = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Selected rows use rowTemplate2 (SelectedTemplateIndex 1) and other rows use
        /// rowTemplate1; rowTemplate3 shows fixed constant text and has no column bindings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.ordersPanel = new System.Windows.Forms.Panel();
            this.noOrdersLabel = new System.Windows.Forms.Label();
            this.orderList = new Resco.Controls.AdvancedList.AdvancedList();
            this.rowTemplate1 = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell1 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell2 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell3 = new Resco.Controls.AdvancedList.TextCell();
            this.rowTemplate2 = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell4 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell5 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell6 = new Resco.Controls.AdvancedList.TextCell();
            this.rowTemplate3 = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell7 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell8 = new Resco.Controls.AdvancedList.TextCell();
            this.buttonCell1 = new Resco.Controls.AdvancedList.ButtonCell();
            this.buttonCell2 = new Resco.Controls.AdvancedList.ButtonCell();
            this.textCell9 = new Resco.Controls.AdvancedList.TextCell();
            this.textCell10 = new Resco.Controls.AdvancedList.TextCell();
            this.exitBtn = new System.Windows.Forms.Button();
            this.ordersPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ordersPanel
            // 
            this.ordersPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ordersPanel.Controls.Add(this.noOrdersLabel);
            this.ordersPanel.Controls.Add(this.orderList);
            this.ordersPanel.Location = new System.Drawing.Point(0, 0);
            this.ordersPanel.Name = "ordersPanel";
            this.ordersPanel.Size = new System.Drawing.Size(240, 243);
            // 
            // noOrdersLabel
            // 
            this.noOrdersLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.noOrdersLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
            this.noOrdersLabel.Location = new System.Drawing.Point(3, 52);
            this.noOrdersLabel.Name = "noOrdersLabel";
            this.noOrdersLabel.Size = new System.Drawing.Size(234, 20);
            this.noOrdersLabel.Text = "Нет заказов";
            this.noOrdersLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // orderList
            // 
            this.orderList.ActiveTemplateIndex = 0;
            this.orderList.AlternateTemplateIndex = 0;
            this.orderList.BackColor = System.Drawing.SystemColors.Window;
            this.orderList.DataRows.Clear();
            this.orderList.DataSource = null;
            this.orderList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.orderList.Location = new System.Drawing.Point(0, 0);
            this.orderList.Name = "orderList";
            this.orderList.ScrollbarWidth = 5;
            this.orderList.SelectedTemplateIndex = 1;
            this.orderList.Size = new System.Drawing.Size(240, 243);
            this.orderList.TabIndex = 0;
            this.orderList.Templates.Add(this.rowTemplate1);
            this.orderList.Templates.Add(this.rowTemplate2);
            this.orderList.Templates.Add(this.rowTemplate3);
            this.orderList.TouchScrolling = true;
            this.orderList.RowSelect += new Resco.Controls.AdvancedList.RowEventHandler(this.orderList_RowSelect);
            this.orderList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.orderList_MouseDown);
            this.orderList.CellClick += new Resco.Controls.AdvancedList.CellEventHandler(this.orderList_CellClick);
            // 
            // rowTemplate1
            // 
            this.rowTemplate1.BackColor = System.Drawing.Color.Silver;
            this.rowTemplate1.CellTemplates.Add(this.textCell1);
            this.rowTemplate1.CellTemplates.Add(this.textCell2);
            this.rowTemplate1.CellTemplates.Add(this.textCell3);
            this.rowTemplate1.Height = 40;
            this.rowTemplate1.Name = "rowTemplate1";
            // 
            // textCell1
            // 
            this.textCell1.CellSource.ColumnIndex = 0;
            this.textCell1.Location = new System.Drawing.Point(0, 0);
            this.textCell1.Name = "Address";
            this.textCell1.Size = new System.Drawing.Size(-1, 20);
            this.textCell1.TextFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            // 
            // textCell2
            // 
            this.textCell2.CellSource.ColumnIndex = 1;
            this.textCell2.Location = new System.Drawing.Point(0, 20);
            this.textCell2.Name = "Destination";
            this.textCell2.Size = new System.Drawing.Size(190, 20);
            // 
            // textCell3
            // 
            this.textCell3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textCell3.CellSource.ColumnIndex = 2;
            this.textCell3.Location = new System.Drawing.Point(190, 20);
            this.textCell3.Name = "Time";
            this.textCell3.Size = new System.Drawing.Size(40, 20);
            // 
            // rowTemplate2
            // 
            this.rowTemplate2.BackColor = System.Drawing.Color.LightSkyBlue;
            this.rowTemplate2.CellTemplates.Add(this.textCell4);
            this.rowTemplate2.CellTemplates.Add(this.textCell5);
            this.rowTemplate2.CellTemplates.Add(this.textCell6);
            this.rowTemplate2.Height = 40;
            this.rowTemplate2.Name = "rowTemplate2";
            // 
            // textCell4
            // 
            this.textCell4.CellSource.ColumnIndex = 0;
            this.textCell4.Location = new System.Drawing.Point(0, 0);
            this.textCell4.Name = "Address";
            this.textCell4.Size = new System.Drawing.Size(-1, 20);
            this.textCell4.TextFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            // 
            // textCell5
            // 
            this.textCell5.CellSource.ColumnIndex = 1;
            this.textCell5.Location = new System.Drawing.Point(0, 20);
            this.textCell5.Name = "Destination";
            this.textCell5.Size = new System.Drawing.Size(190, 20);
            // 
            // textCell6
            // 
            this.textCell6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textCell6.CellSource.ColumnIndex = 2;
            this.textCell6.Location = new System.Drawing.Point(190, 20);
            this.textCell6.Name = "Time";
            this.textCell6.Size = new System.Drawing.Size(40, 20);
            // 
            // rowTemplate3
            // 
            this.rowTemplate3.BackColor = System.Drawing.Color.NavajoWhite;
            this.rowTemplate3.CellTemplates.Add(this.textCell7);
            this.rowTemplate3.CellTemplates.Add(this.textCell8);
            this.rowTemplate3.CellTemplates.Add(this.buttonCell1);
            this.rowTemplate3.CellTemplates.Add(this.buttonCell2);
            this.rowTemplate3.CellTemplates.Add(this.textCell9);
            this.rowTemplate3.CellTemplates.Add(this.textCell10);
            this.rowTemplate3.Height = 110;
            this.rowTemplate3.Name = "rowTemplate3";
            // 
            // textCell7
            // 
            this.textCell7.CellSource.ConstantData = "Садовая, 10";
            this.textCell7.Location = new System.Drawing.Point(0, 0);
            this.textCell7.Name = "Address";
            this.textCell7.Size = new System.Drawing.Size(-1, 20);
            this.textCell7.TextFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            // 
            // textCell8
            // 
            this.textCell8.CellSource.ConstantData = "Лесная, 7";
            this.textCell8.Location = new System.Drawing.Point(0, 20);
            this.textCell8.Name = "Destination";
            this.textCell8.Size = new System.Drawing.Size(-1, 20);
            // 
            // buttonCell1
            // 
            this.buttonCell1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCell1.ImageAlignment = Resco.Controls.AdvancedList.Alignment.TopCenter;
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell1)).ImageDefault = ((System.Drawing.Image)(resources.GetObject("buttonCell1.ImageDefault")));
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell1)).ImagePosition = new System.Drawing.Point(19, 2);
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell1)).ImagePressed = ((System.Drawing.Image)(resources.GetObject("buttonCell1.ImagePressed")));
            this.buttonCell1.Location = new System.Drawing.Point(172, 60);
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell1)).Name = null;
            this.buttonCell1.Selectable = true;
            this.buttonCell1.Size = new System.Drawing.Size(55, 40);
            this.buttonCell1.Text = "Принять";
            this.buttonCell1.TextAlignment = Resco.Controls.AdvancedList.Alignment.BottomCenter;
            this.buttonCell1.TextFont = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            // 
            // buttonCell2
            // 
            this.buttonCell2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCell2.ImageAlignment = Resco.Controls.AdvancedList.Alignment.TopCenter;
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell2)).ImageDefault = ((System.Drawing.Image)(resources.GetObject("buttonCell2.ImageDefault")));
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell2)).ImagePosition = new System.Drawing.Point(19, 3);
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell2)).ImagePressed = ((System.Drawing.Image)(resources.GetObject("buttonCell2.ImagePressed")));
            this.buttonCell2.Location = new System.Drawing.Point(110, 60);
            ((Resco.Controls.AdvancedList.ButtonCell)(this.buttonCell2)).Name = null;
            this.buttonCell2.Selectable = true;
            this.buttonCell2.Size = new System.Drawing.Size(55, 40);
            this.buttonCell2.Text = "Просмотр";
            this.buttonCell2.TextAlignment = Resco.Controls.AdvancedList.Alignment.BottomCenter;
            this.buttonCell2.TextFont = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            // 
            // textCell9
            // 
            this.textCell9.CellSource.ConstantData = "15:09";
            this.textCell9.Location = new System.Drawing.Point(80, 40);
            this.textCell9.Name = "Time";
            this.textCell9.Size = new System.Drawing.Size(42, 20);
            // 
            // textCell10
            // 
            this.textCell10.CellSource.ConstantData = "Время подачи";
            this.textCell10.Location = new System.Drawing.Point(0, 40);
            ((Resco.Controls.AdvancedList.Cell)(this.textCell10)).Name = null;
            this.textCell10.Size = new System.Drawing.Size(80, 20);
            // 
            // exitBtn
            // 
            this.exitBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exitBtn.Location = new System.Drawing.Point(132, 249);
            this.exitBtn.Name = "exitBtn";
            this.exitBtn.Size = new System.Drawing.Size(105, 40);
            this.exitBtn.TabIndex = 1;
            this.exitBtn.Text = "Выход";
            this.exitBtn.Click += new System.EventHandler(this.exitBtn_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.exitBtn);
            this.Controls.Add(this.ordersPanel);
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.Text = "Заказы такси";
            this.ordersPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
