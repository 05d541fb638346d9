using System;

namespace Now.Entities
{
    /// <summary>
    /// One dispatch of the dispatch data: orders sent from a location at a time, and what their
    /// delivery cost.
    /// </summary>
    public class Dispatch
    {
        public DateTime Time { get; set; }

        public string Location { get; set; }

        public int Orders { get; set; }

        public decimal DeliveryCost { get; set; }
    }

    public class TotalDeliveryCosts : ValueEntity
    {
        public int Orders { get; set; }

        public decimal DeliveryCost { get; set; }
    }

    public class DispatchedOrdersForPeriod
    {
        public string Period { get; set; }

        public int Orders { get; set; }

        public decimal DeliveryCost { get; set; }
    }

    public class DispatchedOrdersForDate
    {
        public DateTime Date { get; set; }

        public int Orders { get; set; }
    }

    public class ConsolidationLocationSummary
    {
        public string Location { get; set; }

        public int Orders { get; set; }

        public decimal DeliveryCost { get; set; }
    }
}
