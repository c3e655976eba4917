/*
 * Shows one taxi order and moves it through its statuses on the driver's command. Assigning Order
 * fills the static fields (addresses, tariff, luggage), then the status-dependent fields and
 * button captions, then attaches the distance listener. Each button click picks a target status
 * and calls the shared Client's SetOrderStatus. The returned Deferred's success or error callback
 * then re-enables the controls and calls OrderStatusChanged, which starts or stops the wait and
 * route timers, sets or clears the client's current order and redraws the status fields. Timer
 * ticks and distance updates refresh the running totals through BeginInvoke.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Common;
using NLog;

namespace TaxiTerminal
{
    public partial class DetailForm : Form
    {
        /// <summary>
        /// One logger under a fixed name, used to trace status change attempts and their failures.
        /// </summary>
        private Logger logger = LogManager.GetLogger("Common.TaxiTerminal");

        public DetailForm()
        {
            // Must run before the timers are built, because their handlers and the rest of the
            // form touch the designer-created items.
            InitializeComponent();

            // инициализация таймера обновления прогресса обновления
            timer = new Timer();
            // Only animates the progress bar while a status request is pending; EnableControls
            // turns it off again.
            timer.Interval = 500; // пол секунда
            timer.Tick += new EventHandler(timer_Tick);

            // инициализация таймера обновления времени ожидания
            waitTimer = new Timer();
            // Enabled by OrderStatusChanged for Pulledup and Wait, disabled again on Onload,
            // Finished or Canceled.
            waitTimer.Interval = 1000; // 1 секунда
            waitTimer.Tick += new EventHandler(waitTimer_Tick);

            // инициализация таймера обновления времени загрузки в пути
            routeTimer = new Timer();
            // Enabled only for hourly orders once they go Onload; it refreshes the elapsed trip
            // time and the hourly summary.
            routeTimer.Interval = 1000; // 1 секунда
            routeTimer.Tick += new EventHandler(routeTimer_Tick);
        }

        /// <summary>
        /// A single reused pop-up for status change errors; both error handlers hide it first so a
        /// new message shows even if an old one is still on screen.
        /// </summary>
        Notification notification = new Notification();

        void timer_Tick(object sender, EventArgs e)
        {
            // Advances the bar one step per tick and wraps to Minimum after Maximum, so it loops
            // for as long as the request runs.
            BeginInvoke(new MethodInvoke(delegate()
            {
                progressBar.Value = (progressBar.Value >= progressBar.Maximum) ? progressBar.Minimum : progressBar.Value + 1;
            }));
        }

        /// <summary>
        /// Created on first use and then kept, so the same dialog and its last Minutes value are
        /// reused across clicks.
        /// </summary>
        private DriveUpForm driveUpForm;

        private DriveUpForm DriveUpForm
        {
            get
            {
                if (driveUpForm == null)
                {
                    driveUpForm = new DriveUpForm();
                }

                return driveUpForm;
            }
        }

        Order order;
        /// <summary>
        /// Setting this property is what loads the form. It must be assigned before the form is
        /// shown, since every handler reads order. It does not start any timer.
        /// </summary>
        public Order Order
        {
            get { return order; }
            set
            {
                order = value;
                // Static fields go first so that RefreshDynamicPropsUI can then override
                // waitTimeItem visibility per status.
                RefreshStaticPropsUI();
                RefreshDynamicPropsUI();
                SetListeners();
            }
        }

        void waitTimer_Tick(object sender, EventArgs e)
        {
            // While the car waits at the pickup, only time beyond freeWaitMinutes counts. Example:
            // pulled up 12 minutes ago with 5 free minutes gives 7 minutes. Before the free time
            // runs out, currentWaitTime is left as it was.
            if (order.status == OrderStatus.Pulledup)
            {
                if ((DateTime.Now - order.pulledUp).TotalMinutes > Order.freeWaitMinutes)
                {
                    order.currentWaitTime = TimeSpan.FromMinutes((DateTime.Now - order.pulledUp).TotalMinutes - Order.freeWaitMinutes);
                }
            }
            else if (order.status == OrderStatus.Wait)
            {
                // During a paid stop the current stop's length is added to the wait already stored
                // in waitTime. Example: stop started 2 minutes ago with 3 minutes stored gives 5
                // minutes.
                order.currentWaitTime = DateTime.Now - order.waitStart + order.waitTime;
            }

            UpdateWaitTime();
        }

        void routeTimer_Tick(object sender, EventArgs e)
        {
            UpdateRouteTime();
        }

        Timer timer;        // Таймер оповещений
        Timer waitTimer;    // Таймер времени ожидания на адресе посадки
        Timer routeTimer;   // Таймер времени в пути

        /// <summary>
        /// Fills the fields that do not depend on status. It reads order without a null check, so
        /// order must be set first.
        /// </summary>
        private void RefreshStaticPropsUI()
        {
            addressItem.Text = order.address;
            destinationItem.Text = order.destination;
            // "t" is the current culture's short time pattern, so only hours and minutes appear.
            timeItem.Text = order.time.ToString("t");
            // The price line has three forms. A nonzero totalPrice shows only that sum. Otherwise
            // a nonzero perHourPrice gives an hourly tariff, with the call price only when it is
            // nonzero. Otherwise the per-kilometre tariff is shown, with luggage and business
            // extras appended by luggageType and tripBusiness.
            if (order.totalPrice != 0)
            {
                priceItem.Text = order.totalPrice.ToString("G") + "р.";
            }
            else if(order.perHourPrice != 0)
            {
                priceItem.Text = (order.callPrice != 0 ? (order.callPrice.ToString("G") + "р.вызов ") : "") + 
                    order.perHourPrice.ToString("G") + "р/час";
            } else {
                priceItem.Text = order.callPrice.ToString("G") + "р.вызов " + order.perKmPrice.ToString("G") + "р/км " +
                    (order.luggageType == 2 ? (Order.standartLuggagePrice.ToString("G") + "р.багаж ") : "") + 
                    (order.luggageType == 3 ? (Order.bulkyLuggagePrice.ToString("G") + "р.багаж ") : "") +
                    (order.tripBusiness ? (Order.businessTripPrice.ToString("G") + "р.бизнес") : "");
            }
            // luggageType 2 and 3 are the only values that show the luggage row; any other value
            // hides it.
            switch (order.luggageType)
            {
                    case 2:
                    luggageItem.Visible = true;
                    luggageItem.Text = "стандартный";
                    break;
                    case 3:
                    luggageItem.Visible = true;
                    luggageItem.Text = "крупногабаритный";
                    break;
                    default:
                    luggageItem.Visible = false;
                    break;
            }

            // если есть цена за час и нет таксометра - место назначения скрывается
            if (order.totalPrice == 0 && order.perHourPrice != 0)
            {
                destinationItem.Visible = false;
            }
            else
            {
                destinationItem.Visible = true;
            }

            // если недействительно время ожидания - скрывается
            if (order.waitPrice == 0)
            {
                // This branch never sets the item back to visible; RefreshDynamicPropsUI shows it
                // again for the statuses that need it.
                waitTimeItem.Visible = false;
            }
        }

        /// <summary>
        /// Sets which live fields are shown and what the two buttons say for the current status. It
        /// is called from the Order setter and, queued through BeginInvoke, after every status
        /// change.
        /// </summary>
        private void RefreshDynamicPropsUI()
        {
            switch (order.status)
            {
                case OrderStatus.New:
                    distanceItem.Visible = false;
                    waitTimeItem.Visible = false;
                    routeTimeItem.Visible = false;
                    summaryItem.Visible = false;
                    mainBtn.Text = "Принять";
                    secondBtn.Visible = true;
                    secondBtn.Text = "Закрыть";
                    break;
                case OrderStatus.Accepted:
                    distanceItem.Visible = false;
                    summaryItem.Visible = false;
                    waitTimeItem.Visible = false;
                    routeTimeItem.Visible = false;
                    summaryItem.Visible = false;
                    mainBtn.Text = "Жду клиента";
                    secondBtn.Visible = true;
                    secondBtn.Text = "Отказ";
                    break;
                case OrderStatus.Pulledup:
                    distanceItem.Visible = false;
                    waitTimeItem.Visible = false;
                    routeTimeItem.Visible = false;
                    //Показываем сумму для обратной связи
                    summaryItem.Visible = order.waitPrice != 0;
                    // The summary is only visible at this stage when waiting is charged, because
                    // the charge can grow while the client is awaited.
                    summaryItem.Text = order.Price.ToString("G") + "р";
                    mainBtn.Text = "В пути";
                    secondBtn.Visible = true;
                    secondBtn.Text = "Отказ";
                    break;
                case OrderStatus.Onload:
                    distanceItem.Visible = true;
                    // для почасовых заказов время простоя не отображается
                    if (order.totalPrice == 0 && order.perHourPrice != 0)
                    {
                        waitTimeItem.Visible = false;
                        secondBtn.Visible = false;
                        routeTimeItem.Visible = true;
                    }
                    else
                    {
                        if (order.waitPrice != 0)
                        {
                            waitTimeItem.Visible = true;
                            waitTimeItem.Text = TimeSpanToString(order.waitTime);
                        }
                        else
                        {
                            waitTimeItem.Visible = false;
                        }

                        secondBtn.Visible = true;
                        secondBtn.Text = "Простой";
                        routeTimeItem.Visible = false;
                    }
                    // "F03" prints three decimals, for example 12.3456 becomes "12.346".
                    distanceItem.Text = order.distance.ToString("F03");
                    summaryItem.Visible = true;
                    summaryItem.Text = order.Price.ToString("G") + "р";
                    mainBtn.Text = "Прибыл";
                    break;
                case OrderStatus.Wait:
                    distanceItem.Visible = true;
                    waitTimeItem.Visible = true;
                    routeTimeItem.Visible = false;
                    summaryItem.Visible = true;
                    distanceItem.Text = order.distance.ToString("F03");
                    waitTimeItem.Text = TimeSpanToString(order.waitTime);
                    summaryItem.Text = order.Price.ToString("G") + "р";
                    mainBtn.Text = "Поехали";
                    secondBtn.Visible = false;
                    break;
                case OrderStatus.Finished:
                // Finished and Canceled leave the fields as they were and only turn the main
                // button into a close action.
                case OrderStatus.Canceled:
                    mainBtn.Text = "Закрыть";
                    secondBtn.Visible = false;
                    break;

                default:
                    break;
            }

            // если текущий заказ занят - изменяем кнопку на "закрыть"
            if (Client.GetInstance().CurrentOrder != null && Client.GetInstance().CurrentOrder.id != this.order.id)
            {
                mainBtn.Text = "Закрыть";
                secondBtn.Visible = false;
            }
        }

        /// <summary>
        /// Only Onload and Wait route the client's distance updates to this form, while any other
        /// status clears the client's onDistanceChanged. Because there is a single callback slot,
        /// the form that set it last receives the updates.
        /// </summary>
        private void SetListeners()
        {
            switch (order.status)
            {
                case OrderStatus.Onload:
                    Client.GetInstance().onDistanceChanged = this.SetDistance;
                    break;
                case OrderStatus.Wait:
                    Client.GetInstance().onDistanceChanged = this.SetDistance;
                    break;

                default:
                    Client.GetInstance().onDistanceChanged = null;
                    break;
            }
        }

        private void mainBtn_Click(object sender, EventArgs e)
        {
            // Status changes are allowed only for an order that is still open and that is either
            // the client's current order or taken while none is current. Otherwise the click just
            // hides the form.
            if (this.order.status != OrderStatus.Finished && 
                this.order.status != OrderStatus.Canceled &&
                (Client.GetInstance().CurrentOrder == null || 
                Client.GetInstance().CurrentOrder.id == this.order.id))
            {
                //отключаем кнопку на время вызова обновления
                mainBtn.Enabled = false;
                secondBtn.Enabled = false;
                //показываем таймер
                progressBar.Value = progressBar.Minimum;
                progressBar.Visible = true;
                timer.Enabled = true;
                
                //Сохраняем состояние для уточнения при ошибке подтверждения
                OrderStatus oldOrderStatus = order.status;
                OrderStatus newOrderStatus = order.status;

                switch (order.status)
                {
                    case OrderStatus.New:
                        newOrderStatus = OrderStatus.Accepted;
                        // Accepting first asks for the drive-up minutes. Cancelling the dialog
                        // restores the controls and sends nothing.
                        if (DriveUpForm.ShowDialog() == DialogResult.OK)
                        {
                            order.driveUp = DriveUpForm.Minutes;
                        }
                        else
                        {
                            EnableControls();
                            return;
                        }
                        break;
                    case OrderStatus.Accepted:
                        newOrderStatus = OrderStatus.Pulledup;
                        break;
                    case OrderStatus.Pulledup:
                        newOrderStatus = OrderStatus.Onload;
                        break;
                    case OrderStatus.Onload:
                        newOrderStatus = OrderStatus.Finished;
                        break;
                    case OrderStatus.Wait:
                        newOrderStatus = OrderStatus.Onload;
                        break;
                    default:
                        break;
                }

                logger.Debug("Trying to change status on order#{0} from {1} to {2}", order.id, order.status.ToString(), newOrderStatus.ToString());

                // The drive-up minutes are sent only when accepting; every other transition passes
                // 0.
                Deferred deferred = Client.GetInstance().SetOrderStatus(order, newOrderStatus, (newOrderStatus == OrderStatus.Accepted ? this.DriveUpForm.Minutes : 0));

                deferred.AddCallback(delegate()
                {
                    logger.Debug("order#{0} successifully changed to {1}", order.id, newOrderStatus.ToString());
                    EnableControls();

                    // Only the Pulledup to Onload step re-attaches the distance listener, because
                    // Onload is the first status in which SetListeners routes distance to this
                    // form.
                    if (oldOrderStatus == OrderStatus.Pulledup && newOrderStatus == OrderStatus.Onload)
                    {
                        OrderStatusChanged(newOrderStatus);
                        SetListeners();
                    }
                    else
                    {
                        OrderStatusChanged(newOrderStatus);
                    }
                },
                 delegate(Exception ex)
                 {
                     logger.Debug("Exception thrown when trying to change status on order#{0}: {1}", order.id, ex);
                     EnableControls();

                     this.BeginInvoke(new MethodInvoke(delegate()
                     {
                         if (notification.Visible)
                         {
                             notification.Visible = false;
                         }
                         notification.Caption = "Ошибка";
                         notification.Critical = true;
                         notification.Text = ex.Message;
                         notification.InitialDuration = 10;
                         notification.Visible = true;

                     }));

                     // If the order already carries the target status despite the error, the local
                     // effects of the change are still applied.
                     if (order.status == newOrderStatus)
                     {
                         OrderStatusChanged(newOrderStatus);
                     }
                 });
            }
            else
            {
                this.Hide();
            }
        }

        /// <summary>
        /// The second button declines a new order, cancels an accepted or pulled-up one, or starts
        /// a paid stop during the trip. New hides the form without any request, because
        /// newOrderStatus stays equal to the current status.
        /// </summary>
        private void secondBtn_Click(object sender, EventArgs e)
        {
            OrderStatus newOrderStatus = order.status;

            switch (order.status)
            {
                case OrderStatus.New:
                    timer.Enabled = false;
                    this.Hide();
                    break;
                case OrderStatus.Accepted:
                    newOrderStatus = OrderStatus.Canceled;
                    break;
                case OrderStatus.Pulledup:
                    newOrderStatus = OrderStatus.Canceled;
                    break;
                case OrderStatus.Onload:
                    newOrderStatus = OrderStatus.Wait;
                    break;                
                default:
                    break;
            }

            // Any status without a mapping leaves newOrderStatus unchanged, so nothing is sent.
            if (order.status != newOrderStatus)
            {
                //отключаем кнопку на время вызова обновления
                mainBtn.Enabled = false;
                secondBtn.Enabled = false;
                //показываем таймер
                progressBar.Value = progressBar.Minimum;
                progressBar.Visible = true;
                timer.Enabled = true;

                Deferred deferred = Client.GetInstance().SetOrderStatus(order, newOrderStatus, 0);

                deferred.AddCallback(delegate()
                {
                    EnableControls();
                    OrderStatusChanged(newOrderStatus);
                },
                 delegate(Exception ex)
                 {
                     logger.Debug("Exception thrown when trying to change status on order#{0}: {1}", order.id, ex);
                     EnableControls();

                     this.BeginInvoke(new MethodInvoke(delegate()
                     {
                         if (notification.Visible)
                         {
                             notification.Visible = false;
                         }
                         notification.Caption = "Ошибка";
                         notification.Critical = true;
                         notification.Text = ex.Message;
                         notification.InitialDuration = 10;
                         notification.Visible = true;

                     }));

                     if (order.status == newOrderStatus)
                     {
                         OrderStatusChanged(newOrderStatus);
                     }
                 });
            }
        }

        /// <summary>
        /// Queued with BeginInvoke so it can be called from the Deferred callbacks. It also stops
        /// the progress timer that the click handlers started.
        /// </summary>
        private void EnableControls()
        {
            BeginInvoke(new MethodInvoke(delegate()
            {
                mainBtn.Enabled = true;
                secondBtn.Enabled = true;

                //скрываем таймер
                progressBar.Visible = false;
                timer.Enabled = false;
            }));
        }

        /// <summary>
        /// Applies the local effects of a status that has been set. Accepted claims the client's
        /// CurrentOrder, which blocks other orders' forms. Finished and Canceled release it. Timer
        /// changes go through BeginInvoke because the callers may be Deferred callbacks.
        /// </summary>
        private void OrderStatusChanged(OrderStatus status)
        {
            if (status == OrderStatus.Accepted)
            {
                Client.GetInstance().CurrentOrder = order;
            }
            else if (status == OrderStatus.Onload)
            {
                BeginInvoke(new MethodInvoke(delegate()
                {
                    waitTimer.Enabled = false;
                    // Only hourly orders without a fixed total track route time; others are billed
                    // through distance.
                    if (order.totalPrice == 0 && order.perHourPrice != 0)
                    {
                        routeTimer.Enabled = true;
                    }
                }));
            }
            else if (status == OrderStatus.Pulledup || status == OrderStatus.Wait)
            {
                BeginInvoke(new MethodInvoke(delegate()
                {
                    waitTimer.Enabled = true;
                }));
            }
            else if (status == OrderStatus.Finished || status == OrderStatus.Canceled)
            {
                BeginInvoke(new MethodInvoke(delegate()
                {
                    waitTimer.Enabled = false;
                    routeTimer.Enabled = false;
                }));

                Client.GetInstance().CurrentOrder = null;
            }

            // Queued after the timer changes, so the fields are redrawn with the new status in
            // every case.
            BeginInvoke(new MethodInvoke(delegate()
            {
                RefreshDynamicPropsUI();
            }));
        }

        /// <summary>
        /// Receives distance updates from the client. The value is stored at once, and only the
        /// display is queued to the form's thread.
        /// </summary>
        private void SetDistance(Double distance)
        {
            order.distance = distance;
            this.BeginInvoke(new MethodInvoke(delegate()
            {
                distanceItem.Text = distance.ToString("F03") + "км";
                // With a fixed totalPrice the summary does not depend on distance, so it is left
                // alone.
                if (order.totalPrice == 0)
                {
                    summaryItem.Text = order.Price.ToString("G") + "р";
                }
            }));
        }

        /// <summary>
        /// Shows currentWaitTime as computed by waitTimer_Tick, plus the running price when there
        /// is no fixed total.
        /// </summary>
        private void UpdateWaitTime()
        {
            this.BeginInvoke(new MethodInvoke(delegate()
            {
                waitTimeItem.Text = TimeSpanToString(order.currentWaitTime);
                if (order.totalPrice == 0)
                {
                    summaryItem.Text = order.Price.ToString("G") + "р";
                }
            }));
        }

        private void UpdateRouteTime()
        {
            this.BeginInvoke(new MethodInvoke(delegate()
            {
                // Elapsed time is measured from tripStart on each tick rather than summed from
                // ticks.
                routeTimeItem.Text = TimeSpanToString(DateTime.Now - order.tripStart);
                if (order.totalPrice == 0 && order.perHourPrice != 0)
                {
                    summaryItem.Text = order.Price.ToString("G") + "р";
                }
            }));
        }

        string TimeSpanToString(TimeSpan time)
        {
            // Hours come from TotalHours, so they do not wrap at 24. Example: 26 h 5 min 9 s
            // prints "26:05:09".
            return ((int)Math.Floor(time.TotalHours)).ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D02");
        }

        /// <summary>
        /// Stops all three timers so no tick runs against a form that is closing.
        /// </summary>
        private void DetailForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer.Enabled = false;
            waitTimer.Enabled = false;
            routeTimer.Enabled = false;
        }
    }
}
