using System;

namespace Common
{
    /// <summary>
    /// Заказ: what the dispatch server sends, and the times the forms stamp while it is worked.
    /// </summary>
    [Serializable]
    public class Order
    {
        public static int freeWaitMinutes = 10;
        public static double standartLuggagePrice = 50;
        public static double bulkyLuggagePrice = 100;
        public static double businessTripPrice = 200;

        public int id;
        public OrderStatus status;
        public string address;
        public string destination;
        public DateTime time;
        public int driveUp;
        public double distance;
        public double callPrice;
        public double perKmPrice;
        public double perHourPrice;
        public double totalPrice;
        public double waitPrice;
        public int luggageType;
        public bool tripBusiness;
        public DateTime pulledUp;
        public DateTime waitStart;
        public TimeSpan waitTime;
        public TimeSpan currentWaitTime;
        public DateTime tripStart;

        /// <summary>
        /// Only a change of status stamps the times: the pickup, the start of a pause, and at the
        /// start of the trip the billed wait (the wait at pickup beyond the free minutes, or the
        /// pauses summed).
        /// </summary>
        public OrderStatus Status
        {
            get { return status; }
            set
            {
                if (value == status)
                {
                    return;
                }
                DateTime now = DateTime.Now;
                if (value == OrderStatus.Pulledup)
                {
                    pulledUp = now;
                }
                else if (value == OrderStatus.Wait)
                {
                    waitStart = now;
                }
                else if (value == OrderStatus.Onload && status == OrderStatus.Pulledup)
                {
                    tripStart = now;
                    TimeSpan beyond = now - pulledUp - TimeSpan.FromMinutes(freeWaitMinutes);
                    waitTime = beyond > TimeSpan.Zero ? beyond : TimeSpan.Zero;
                }
                else if (value == OrderStatus.Onload && status == OrderStatus.Wait)
                {
                    waitTime += now - waitStart;
                }
                status = value;
            }
        }

        /// <summary>
        /// Стоимость в рублях: a fixed price, else the call plus the hours of the trip, else the
        /// call, the kilometres, the luggage, the business trip and the billed wait.
        /// </summary>
        public int Price
        {
            get
            {
                double price;
                if (totalPrice != 0)
                {
                    price = totalPrice;
                }
                else if (perHourPrice != 0)
                {
                    double hours = tripStart == DateTime.MinValue ? 0 : (DateTime.Now - tripStart).TotalHours;
                    price = callPrice + perHourPrice * hours;
                }
                else
                {
                    price = callPrice + perKmPrice * distance
                        + (luggageType == 2 ? standartLuggagePrice : 0)
                        + (luggageType == 3 ? bulkyLuggagePrice : 0)
                        + (tripBusiness ? businessTripPrice : 0)
                        + waitPrice * currentWaitTime.TotalMinutes;
                }
                return (int)Math.Round(price);
            }
        }
    }
}
