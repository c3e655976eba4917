namespace Common
{
    /// <summary>
    /// Статус заказа. The forms, the local client and the order feed name the same statuses in
    /// three ways, so the aliases share a value; the value is what travels on every wire.
    /// </summary>
    public enum OrderStatus
    {
        New = 0, free = 0, FREE = 0,
        Accepted = 1, owner = 1, ACCEPTED = 1,
        Pulledup = 2, wait = 2, AT_PLACE = 2,
        Onload = 3, work = 3, MOVING = 3,
        Wait = 4, CLIENT_ONBOARD = 4,
        Finished = 5, none = 5,
        Canceled = 6,
        OVERDUE = 7
    }
}
