/*
 * Checks Order's price rules, the wait times that Status changes stamp, and that a Deferred keeps
 * only its first outcome.
 */
using System;
using System.Threading.Tasks;
using Common;
using Xunit;

namespace Tests
{
    public class OrderTests
    {
        [Fact]
        public void PriceFollowsTheTariff()
        {
            // A set totalPrice is returned as the price here, not the tariff sum.
            Assert.Equal(450, new Order { totalPrice = 450, callPrice = 100, perHourPrice = 600 }.Price);

            Order hourly = new Order { callPrice = 100, perHourPrice = 600 };
            Assert.Equal(100, hourly.Price);
            hourly.tripStart = DateTime.Now.AddMinutes(-30);
            // Hourly: a 100 call plus 600 per hour for 30 minutes of trip gives 100 + 300 = 400.
            Assert.Equal(400, hourly.Price);

            Order perKm = new Order { callPrice = 80, perKmPrice = 25, distance = 2, luggageType = 2, tripBusiness = true,
                waitPrice = 5, currentWaitTime = TimeSpan.FromMinutes(3) };
            // Per km: an 80 call, 2 km at 25 = 50, the luggage and business surcharges, and 3
            // minutes of wait at 5 = 15.
            Assert.Equal(80 + 50 + Order.standartLuggagePrice + Order.businessTripPrice + 15, perKm.Price);
            perKm.luggageType = 3;
            perKm.tripBusiness = false;
            Assert.Equal(80 + 50 + Order.bulkyLuggagePrice + 15, perKm.Price);
        }

        [Fact]
        public void StatusStampsTheBilledWait()
        {
            Order order = new Order();
            order.Status = OrderStatus.Accepted;
            order.Status = OrderStatus.Pulledup;
            // Pulled up two minutes past the free wait, so entering Onload bills 2 minutes of wait
            // and stamps tripStart as now.
            order.pulledUp = DateTime.Now.AddMinutes(-Order.freeWaitMinutes - 2);
            order.Status = OrderStatus.Onload;
            Assert.InRange(order.waitTime.TotalMinutes, 2, 2.1);
            Assert.InRange(order.tripStart, DateTime.Now.AddSeconds(-5), DateTime.Now);

            order.Status = OrderStatus.Wait;
            order.waitStart = order.waitStart.AddMinutes(-3);
            DateTime pauseStart = order.waitStart;
            // A repeated Wait keeps the first waitStart; on Onload the 3 paused minutes add to the
            // earlier 2, giving 5.
            order.Status = OrderStatus.Wait;
            Assert.Equal(pauseStart, order.waitStart);
            order.Status = OrderStatus.Onload;
            Assert.InRange(order.waitTime.TotalMinutes, 5, 5.1);
        }

        [Fact]
        public void DeferredDeliversOnlyItsFirstOutcome()
        {
            Deferred<int> early = new Deferred<int>();
            early.Fire(7);
            early.Error(new Exception("late"));
            int value = 0;
            Exception error = null;
            early.AddCallback(v => value = v, e => error = e);
            Assert.Equal(7, value);
            Assert.Null(error);

            Deferred failing = new Deferred();
            int calls = 0;
            failing.AddCallback(() => calls++, e => calls += 10);
            // Error runs the error callback and the later Fire is ignored, so calls ends at 10 and
            // Wait returns instead of blocking.
            failing.Error(new Exception("refused"));
            failing.Fire();
            Assert.True(Task.Run(() => failing.Wait()).Wait(2000));
            Assert.Equal(10, calls);
        }
    }
}
