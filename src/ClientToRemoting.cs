/*
 * Forwards every Client operation to a Remoting channel opened between "client" and "service". It
 * gets the same deferreds back and re-raises the remote distance, order and GPS notifications as
 * this Client's events. Only SetOrderStatus does more: it wraps the remote deferred so that the
 * local Order changes only after the remote side succeeds.
 */
using System;
using NLog;
using Common;

namespace TaxiTerminal
{
    class ClientToRemoting: Client
    {
        private Remoting remoting;  

        #region interface     
        
        protected ClientToRemoting() : base()
        {
            // The four remoting callbacks are assigned here, so notifications reach subscribers
            // from construction onward.
            remoting = new Remoting("client", "service");
            remoting.onDistanceChanged = new Remoting.DistanceChangedDelegate(DistanceChanged);
            remoting.onOrdersAdded = new Remoting.OrdersAddedDelegate(OrdersAdded);
            remoting.onOrdersRemoved = new Remoting.OrdersRemovedDelegate(OrdersRemoved);
            remoting.onGPSStatusChanged = new Remoting.GPSStatusChangedDelegate(GPSStatusChanged);
        }
        
        /// <summary>
        /// The first call creates the shared instance. If another subclass created Client.instance
        /// first, that instance is returned instead.
        /// </summary>
        public static new Client GetInstance()
        {
            if(Client.instance == null)
            {
                Client.instance = new ClientToRemoting();
            }
            return Client.instance;
        }
        
        public Remoting Remoting
        {
            get { return this.remoting; }
        }

        private void DistanceChanged(double distance)
        {
            if (onDistanceChanged != null)
            {
                onDistanceChanged(distance);
            }
        }

        private void OrdersAdded(Order[] orders)
        {
            if (onOrdersAdded != null)
            {
                onOrdersAdded(orders);
            }
        }
        
        private void OrdersRemoved(int[] ids)
        {
            if (onOrdersRemoved != null)
            {
                onOrdersRemoved(ids);
            }
        }

        private void GPSStatusChanged(int status)
        {
            if (onGPSStatusChanged != null)
            {
                onGPSStatusChanged(status);
            }            
        }
                               
        #endregion

        #region public methods
        
        public override Deferred<bool> Login(string login, string pass)
        {
            return remoting.Login(login, pass);
        }

        public override Deferred SetOrderStatus(Order order, OrderStatus status, int driveUp)
        {
            // Only the order's id and the status as an int cross the channel; the Order object
            // stays local.
            Deferred defLocal = remoting.OrderStatusChanged(order.id, (int)status, driveUp);
            Deferred defGlobal = new Deferred();
            // On success the local status is set before defGlobal fires, so its callbacks see the
            // new status. On failure the status is left unchanged and the error is passed on.
            defLocal.AddCallback(delegate
            {
                order.Status = status;
                defGlobal.Fire();
            }, delegate(Exception exception)
            {
                defGlobal.Error(exception);
            });    
            return defGlobal;
        }

        public override Deferred SendCommand(string command)
        {
            return remoting.SendCommand(command);
        }

        public override Deferred<Order> GetOrder(int orderId)
        {
            return remoting.GetOrder(orderId);
        }
        
        #endregion

        #region public methods
        
        protected override void Dispose(bool finalizing)
        {
            base.Dispose(finalizing);
            remoting.Close();
        }
        
        /// <summary>
        /// Exceptions from Dispose are swallowed so that they do not escape the finalizer.
        /// </summary>
        ~ClientToRemoting()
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
