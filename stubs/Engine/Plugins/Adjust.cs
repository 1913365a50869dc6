// Stand-in for the Adjust SDK (com.adjust.sdk): tracking an event prints one line.
using System;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public string eventToken;
        public double? revenue;
        public string currency;
        public string transactionId;

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }

        public void setTransactionId(string transactionId)
        {
            this.transactionId = transactionId;
        }
    }

    public static class Adjust
    {
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            // Only prints the event line, where the Adjust SDK sends the event to Adjust's
            // servers.
            Console.WriteLine("[Adjust] trackEvent " + adjustEvent.eventToken + (adjustEvent.revenue.HasValue ? " revenue " + adjustEvent.revenue + " " + adjustEvent.currency + " tx " + adjustEvent.transactionId : ""));
        }
    }
}
