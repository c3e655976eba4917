/*
 * Checks that DetailForm shows an assigned Order in its text items, reading the private
 * ItemTextBox fields by reflection. A second order assigned to the same form must rewrite those
 * items, and hide the ones the new order has no data for.
 */
using System;
using System.Reflection;
using Common;
using Resco.Controls.DetailView;
using TaxiTerminal;
using Xunit;

namespace Tests
{
    public class DetailFormTests
    {
        private static ItemTextBox Item(DetailForm form, string name)
        {
            // Field names must match the form's private fields exactly; a renamed field makes
            // GetField return null and the test fails with a NullReferenceException.
            return (ItemTextBox)typeof(DetailForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void ShowsTheOrderWithItsTariff()
        {
            ClientToLocal.GetInstance();
            using (DetailForm form = new DetailForm())
            {
                form.Order = new Order { id = 103, address = "Арбат, 25", destination = "Вокзал", time = new DateTime(2026, 12, 14, 15, 45, 0),
                    callPrice = 80, perKmPrice = 25, luggageType = 2, tripBusiness = true };
                Assert.Equal("Арбат, 25", Item(form, "addressItem").Text);
                Assert.Equal("80р.вызов 25р/км 50р.багаж 200р.бизнес", Item(form, "priceItem").Text);
                Assert.True(Item(form, "luggageItem").Visible);
                Assert.Equal("стандартный", Item(form, "luggageItem").Text);

                // An hourly tariff with no destination and no luggage: the price line drops the
                // per-km, luggage and business parts, and both items are hidden.
                form.Order = new Order { id = 102, callPrice = 100, perHourPrice = 600 };
                Assert.Equal("100р.вызов 600р/час", Item(form, "priceItem").Text);
                Assert.False(Item(form, "destinationItem").Visible);
                Assert.False(Item(form, "luggageItem").Visible);
            }
        }
    }
}
