/*
 * Runs the taxi client in-process. A WebClient talks to the server, a GPSProxy reports position
 * and distance, and a DBHelper mirrors the session, orders and positions locally. Each public call
 * registers a deferred under deferredsLock, queues its handler on the thread pool and returns the
 * deferred at once. The handler later completes the deferred through FireDeferred or
 * ErrorDeferred. A background thread counts down the pending deferreds and fails those that run
 * out. Orders pushed by the server are cached by id, and the feed, GPS and pool threads reach that
 * cache and currentOrder only under ordersLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using NLog;
using Common;

namespace TaxiTerminal
{
    class ClientToLocal: Client
    {
        private HttpHelper httpHelper;
        private WebClient webClient;
        private DBHelper dbHelper;        
        /// <summary>
        /// Filled nowhere in this class; the server URLs are written into webClient.Urls instead.
        /// </summary>
        private Dictionary<string, string> urls = new Dictionary<string, string>();
        /// <summary>
        /// Mirrors the orders inserted into the database, keyed by order id; the handlers refuse
        /// any id missing here.
        /// </summary>
        private Dictionary<int, Order> orders = new Dictionary<int, Order>();
        /// <summary>
        /// Guards orders and currentOrder, which the feed, the GPS and the pool workers all reach.
        /// </summary>
        private object ordersLock = new object();
        private GPSProxy gpsProxy;
        /// <summary>
        /// Guards deferreds, which the public methods, the pool workers and the timeout thread all
        /// change.
        /// </summary>
        private object deferredsLock = new object();
        /// <summary>
        /// Deferreds that are neither fired nor failed yet. Finishing one means taking it out of
        /// this list, so each is completed at most once.
        /// </summary>
        private List<AbstractDeferred> deferreds = new List<AbstractDeferred>();
        /// <summary>
        /// The four WaitCallbacks are built on first use and reused; per-call data travels in the
        /// WaitCallbackState.
        /// </summary>
        private WaitCallback orderStatusChangedWC;
        private WaitCallback getOrderWC;
        private WaitCallback loginWC;
        private WaitCallback sendCommandWC;
        /// <summary>
        /// Read by the CheckTimeout loop and set by Dispose to end it.
        /// </summary>
        private bool stop;
        private Thread checkTimeoutThread;
                                       
        #region events and dialogs callbacks
        private void webClient_Synchronized(object sender, EventArgs e)
        {
            this.dbHelper.UpdateSession();
        }
        
        /// <summary>
        /// Each order is written to the database before it is cached. Dictionary.Add throws if an
        /// id is already cached, and the event is then not raised.
        /// </summary>
        private void webClient_OrdersAdded(Order[] orders)
        {
            lock (this.ordersLock)
            {
                foreach (Order order in orders)
                {
                    dbHelper.InsertOrder(order);
                    this.orders.Add(order.id, order);
                }
            }
            // Subscribers are called outside ordersLock, so they may call back into this client
            // without holding it.
            if (onOrdersAdded != null)
            {
                onOrdersAdded(orders); 
            }
        }

        /// <summary>
        /// Removing an id that is not cached is a no-op for the dictionary. A removed current order
        /// stops being current.
        /// </summary>
        private void webClient_OrdersRemoved(int[] ids)
        {
            lock (this.ordersLock)
            {
                foreach (int orderId in ids)
                {
                    // The database row is deleted even when the id is not cached.
                    dbHelper.DeleteOrder(orderId);
                    this.orders.Remove(orderId);
                    if (currentOrder != null && currentOrder.id == orderId)
                    {
                        currentOrder = null;
                    }
                }
            }
            if (onOrdersRemoved != null)
            {
                onOrdersRemoved(ids);
            }
        }
                
        private void gpsProxy_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // The web client is handed the latest fix, and each fix is also stored locally.
            webClient.Position = e.Position;
            this.dbHelper.InsertPosition(e.Position);
        }

        private void gpsProxy_DistanceChanged(object sender, DistanceEventArgs e)
        {
            // Only the current order gathers distance. With no current order the value is still
            // passed to subscribers but not stored.
            lock (this.ordersLock)
            {
                if (currentOrder != null)
                {
                    currentOrder.distance = e.Distance;
                    this.dbHelper.UpdateOrder(currentOrder);                
                }
            }
            if (onDistanceChanged != null)
            {
                onDistanceChanged(e.Distance);
            }
        }  

        private void gpsProxy_StatusChanged(object sender, GPSStatusEventArgs e)
        {
            if (onGPSStatusChanged != null)
            {
                onGPSStatusChanged((int)e.Status);
            }
        }

        #endregion                 
        
        #region private methods
                        
        /// <summary>
        /// Private, so instances come only from GetInstance. It sets up the web client from
        /// configuration, hooks the feed and GPS events and then starts the GPS and the timeout
        /// thread.
        /// </summary>
        private ClientToLocal() : base()
        {
            this.dbHelper = new DBHelper();
            this.httpHelper = new HttpHelper();                        

            this.webClient = new WebClient();
            XmlNode webNode = null;
            if (Configuration.GetInstance().IsParsed)
            {
                webNode = Configuration.GetInstance().SelectSingleNode("/config/web");
                if (webNode != null)
                {
                    this.webClient.Server = webNode.Attributes["server"].Value;
                    
                    // Each url node adds a name or overwrites one already in webClient.Urls.
                    XmlNodeList urls = webNode.SelectNodes("url");
                    foreach (XmlNode url in urls)
                    {
                        if (this.webClient.Urls.ContainsKey(url.Attributes["name"].Value))
                        {
                            this.webClient.Urls[url.Attributes["name"].Value] = url.Attributes["url"].Value;
                        }
                        else
                        {
                            this.webClient.Urls.Add(url.Attributes["name"].Value, url.Attributes["url"].Value);
                        }
                    }
                    
                }
            }
            // With no parsed configuration or no web node, only the login and order paths are set,
            // and the server stays unset.
            if (webNode == null)
            {
                this.webClient.Urls["login"] = "/taxi/login.php";
                this.webClient.Urls["order"] = "/taxi/order.php";
            }
            
            
            this.webClient.Synchronized += new EventHandler(webClient_Synchronized);
            this.webClient.OrdersAdded += new WebClient.AddOrders(webClient_OrdersAdded);
            this.webClient.OrdersRemoved += new WebClient.RemoveOrdersById(webClient_OrdersRemoved);

            this.gpsProxy = new GPSProxy(true);
            this.gpsProxy.PositionChanged += new EventHandler<PositionChangedEventArgs>(gpsProxy_PositionChanged);
            this.gpsProxy.DistanceChanged += new EventHandler<DistanceEventArgs>(gpsProxy_DistanceChanged);
            this.gpsProxy.StatusChanged += new EventHandler<GPSStatusEventArgs>(gpsProxy_StatusChanged);
            logger.Trace("Starting GpsProxy");
            this.gpsProxy.Start();  
            
            // As a background thread it does not keep the process alive on exit.
            this.checkTimeoutThread = new Thread(new ThreadStart(CheckTimeout));
            this.checkTimeoutThread.IsBackground = true;
            this.checkTimeoutThread.Start();
        }
        
        /// <summary>
        /// Creates the instance on the first call and returns the shared Client.instance after
        /// that. If another subclass filled Client.instance first, that instance is returned.
        /// </summary>
        public static new Client GetInstance()
        {
            if(Client.instance == null)
            {
                Client.instance = new ClientToLocal();
            }
            return Client.instance;
        }
        
        /// <summary>
        /// Each pass takes about 100 ms of sleep and lowers every Timeout by 100. A deferred with
        /// Timeout 300 goes 300, 200, 100, 0 and fails on the fourth pass, about 400 ms after it
        /// was added.
        /// </summary>
        private void CheckTimeout()
        {
            while (stop == false)
            {
                lock (this.deferredsLock)
                {
                    if (this.deferreds.Count > 0)
                    {
                        // Walking backwards lets RemoveAt drop an entry without shifting the
                        // entries not yet visited.
                        for (int i = this.deferreds.Count - 1; i >= 0; i--)
                        {
                            if (this.deferreds[i].Timeout <= 0)
                            {
                                logger.Error("Timeout in deferred: {0}", this.deferreds[i].Info);
                                this.deferreds[i].Error(new TimeoutException("Timeout"));
                                deferreds.RemoveAt(i);
                            }
                            else
                            {
                                this.deferreds[i].Timeout -= 100;
                            }
                        }
                    }
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Fires only if the deferred is still pending, so one that already timed out is not fired
        /// too. The callbacks run while deferredsLock is held.
        /// </summary>
        private void FireDeferred(Deferred def)
        {
            lock (this.deferredsLock)
            {
                if (this.deferreds.Contains(def))
                {
                    this.deferreds.Remove(def);
                    def.Fire();
                }
            }
        }
        
        private void FireDeferred<T>(Deferred<T> def, T param)
        {
            lock (this.deferredsLock)
            {
                if (this.deferreds.Contains(def))
                {
                    this.deferreds.Remove(def);
                    def.Fire(param);
                }
            }
        }

        /// <summary>
        /// Same rule as FireDeferred: a deferred no longer in the list is left alone.
        /// </summary>
        private void ErrorDeferred(AbstractDeferred def, Exception exception)
        {
            lock (this.deferredsLock)
            {
                if (this.deferreds.Contains(def))
                {
                    this.deferreds.Remove(def);
                    def.Error(exception);
                }
            }
        }

        /// <summary>
        /// Wipes the local session, orders and positions, then logs in and starts the web client
        /// whatever Login returned. The login and the new SID are saved, but the password is not.
        /// </summary>
        private bool LoginHandler(string login, string pass)
        {
            this.dbHelper.ClearSession();
            this.dbHelper.ClearOrders();
            this.dbHelper.ClearPositions();
            bool loginRes = this.webClient.Login(login, pass);
            this.webClient.Start();
            this.dbHelper.SaveLoginData(login, "", this.webClient.SID);
            return loginRes;
        }

        /// <summary>
        /// Runs on a pool thread. It throws for an order that is not cached, updates the local
        /// order, pushes the change to the server, then adjusts currentOrder, distance measuring
        /// and the database.
        /// </summary>
        private void OrderStatusChangedHandler(int orderId, int status, int driveUp)
        {
            OrderStatus stat = (OrderStatus)status;
            Order order;
            lock (this.ordersLock)
            {
                if (this.orders.ContainsKey(orderId) == false)
                {
                    throw new Exception("Вы не можете работать с этим заказом");
                }

                order = this.orders[orderId];
                // Any change to none clears the current order, whichever order it is.
                if (stat == OrderStatus.none && currentOrder != null)
                {
                    currentOrder = null;
                }
            }
            // The old status is read before any change, because the distance switch below depends
            // on the transition.
            OrderStatus oldStatus = order.status;
            // On free to owner the local status stays free until the server call succeeds. If
            // ChangeOrderStatus throws, the order is still free, is not made current and is not
            // saved.
            if (oldStatus != OrderStatus.free || stat != OrderStatus.owner )
            {
                order.Status = stat;
            }
            
            // A driveUp of 0 leaves the stored driveUp as it was.
            if (stat == OrderStatus.owner && driveUp != 0)
            {
                order.driveUp = driveUp;
            }            

            this.webClient.ChangeOrderStatus(order, stat);
            if (order.Status != stat)
            {
                order.Status = stat;
            }
            // Only the first owned order becomes current, once the server has taken it.
            lock (this.ordersLock)
            {
                if (stat == OrderStatus.owner && currentOrder == null)
                {
                    currentOrder = order;
                }
            }
            
            // Measuring starts on wait to work and stops on work to none. Other transitions leave
            // the GPS as it is.
            if (oldStatus == OrderStatus.wait && stat == OrderStatus.work)
            {
                this.gpsProxy.StartMeasuringDistance();
            }
            else if (oldStatus == OrderStatus.work && stat == OrderStatus.none)
            {
                this.gpsProxy.StopMeasuringDistance();
            }
                                    
            this.dbHelper.UpdateOrder(order);

        }

        /// <summary>
        /// Returns the cached Order object itself, so callers share it with this class.
        /// </summary>
        private Order GetOrderHandler(int orderId)
        {
            lock (this.ordersLock)
            {
                if (this.orders.ContainsKey(orderId) == false)
                {
                    throw new Exception("Вы не можете работать с этим заказом");
                }
                return this.orders[orderId];
            }
        }

        private void SendCommandHandler(string command)
        {
            this.logger.Debug("Get {0} command", command);
            // Recover, Close and unknown commands only log; they raise no error.
            switch (command)
            {
                case "Recover":
                    break;
                case "StartMeasuringDistance":
                    this.logger.Debug("StartMeasuringDistance");
                    this.gpsProxy.StartMeasuringDistance();
                    break;  
                case "StopMeasuringDistance":
                    this.logger.Debug("StopMeasuringDistance");
                    this.gpsProxy.StopMeasuringDistance();
                    break;                 
                // The database, the in-memory orders and currentOrder are cleared.
                case "Logout":
                    // The feed is stopped first so that it does not add orders while the cache is
                    // being cleared.
                    this.webClient.Stop();
                    this.webClient.SID = null;
                    this.dbHelper.ClearSession();
                    this.dbHelper.ClearOrders();                    
                    lock (this.ordersLock)
                    {
                        this.orders.Clear();
                        currentOrder = null;
                    }
                    break;  
                case "Close":
                    this.logger.Debug("Closing service");
                    break;
                default:
                    break;
            }
        }
        
        #endregion      
        #region public interface

        /// <summary>
        /// Registers the deferred before queueing, so the timeout thread covers it and FireDeferred
        /// can find it. The same pattern is used by the other public methods.
        /// </summary>
        public override Deferred<bool> Login(string login, string pass)
        {
            Deferred<bool> deferred = new Deferred<bool>();
            lock (this.deferredsLock)
            {
                this.deferreds.Add(deferred);
            }
            if (loginWC == null)
            {
                loginWC = new WaitCallback(delegate(Object state) 
                {
                    WaitCallbackState wcState = (WaitCallbackState)state;
                    string l = (string)wcState.arguments[0];
                    string p = (string)wcState.arguments[1];
                    Deferred<bool> def = (Deferred<bool>)wcState.deferred;
                    try
                    {
                        bool loginRes = LoginHandler(l, p);
                        this.FireDeferred<bool>(def, loginRes);
                    }
                    catch (Exception exception)
                    {
                       this.ErrorDeferred(def, exception);
                    }
                                        
                });
            }
            ThreadPool.QueueUserWorkItem(this.loginWC, new WaitCallbackState(deferred, new object[] { login, pass }));
            return deferred;
        }

        public override Deferred SetOrderStatus(Order order, OrderStatus status, int driveUp)
        {
            Deferred deferred = new Deferred();
            // Info is what CheckTimeout logs when this deferred times out.
            deferred.Info = "SetOrderStatus order#" + order.id + " status=" + status;
            lock (this.deferredsLock)
            {
                this.deferreds.Add(deferred);
            }
            if (this.orderStatusChangedWC == null)
            {
                this.orderStatusChangedWC = new WaitCallback(delegate(Object state)
                {
                    WaitCallbackState wcState = (WaitCallbackState)state;
                    // Only the order's id is passed on; the handler works on the cached order with
                    // that id.
                    Order ord = (Order)wcState.arguments[0];
                    int stat = (int)wcState.arguments[1];
                    int driveUpMinutes = (int)wcState.arguments[2];
                    Deferred def = (Deferred)wcState.deferred;
                    try
                    {
                        OrderStatusChangedHandler(ord.id, stat, driveUpMinutes);
                        this.FireDeferred(def);
                    }
                    catch (Exception exception)
                    {
                        this.ErrorDeferred(def, exception);
                    }
                });
            }
            ThreadPool.QueueUserWorkItem(this.orderStatusChangedWC,
                new WaitCallbackState(deferred, new object[] { order, status, driveUp }));
            return deferred;
        }

        public override Deferred<Order> GetOrder(int orderId)
        {
            Deferred<Order> deferred = new Deferred<Order>();
            deferred.Info = "GetOrder order#" + orderId;
            lock (this.deferredsLock)
            {
                this.deferreds.Add(deferred);
            }
            if (this.getOrderWC == null)
            {
                this.getOrderWC = new WaitCallback(delegate(Object state)
                {
                    WaitCallbackState wcState = (WaitCallbackState)state;
                    int id = (int)wcState.arguments[0];
                    Deferred<Order> def = (Deferred<Order>)wcState.deferred;
                    try
                    {
                        Order order = GetOrderHandler(id);
                        this.FireDeferred<Order>(def, order);
                    }
                    catch (Exception exception)
                    {
                        this.ErrorDeferred(def, exception);
                    }
                });
            }
            ThreadPool.QueueUserWorkItem(this.getOrderWC,
                new WaitCallbackState(deferred, new object[] { orderId }));
            return deferred;
        }

        public override Deferred SendCommand(string command)
        {
            Deferred deferred = new Deferred();
            deferred.Info = "SendCommand " + command;
            lock (this.deferredsLock)
            {
                this.deferreds.Add(deferred);
            }
            if (this.sendCommandWC == null)
            {
                this.sendCommandWC = new WaitCallback(delegate(Object state)
                {
                    WaitCallbackState wcState = (WaitCallbackState)state;
                    string cmd = (string)wcState.arguments[0];
                    Deferred def = (Deferred)wcState.deferred;
                    try
                    {
                        this.SendCommandHandler(cmd);
                        this.FireDeferred(def);
                    }
                    catch (Exception exception)
                    {
                        this.ErrorDeferred(def, exception);
                    }
                });
            }
            ThreadPool.QueueUserWorkItem(this.sendCommandWC,
                new WaitCallbackState(deferred, new object[] { command }));
            return deferred;
        }

        /// <summary>
        /// Tears down in order: the base class first, then the local session and orders are wiped,
        /// the GPS and the web feed are stopped and the database is closed. Setting stop last ends
        /// the timeout loop on its next check.
        /// </summary>
        protected override void Dispose(bool finalizing)
        {
            base.Dispose(finalizing);
            this.dbHelper.ClearSession();
            this.dbHelper.ClearOrders();  
            this.gpsProxy.Close(); 
            this.webClient.Stop();
            this.dbHelper.Close();
            this.stop = true;
        }

        /// <summary>
        /// Exceptions from Dispose are swallowed so that they do not escape the finalizer.
        /// </summary>
        ~ClientToLocal()
        {
            try
            {
                Dispose(true);
            }
            catch
            { 
            }
        }

        #endregion
    }
}
