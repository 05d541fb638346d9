using System;

namespace Now.Entities
{
    /// <summary>
    /// One warehouse operation: Dispatched, Picked or Received units at a location; PickingTime is
    /// the minutes that a picking took.
    /// </summary>
    public class WarehouseOperation
    {
        public DateTime Time { get; set; }

        public string Location { get; set; }

        public string Operation { get; set; }

        public int Units { get; set; }

        public decimal PickingTime { get; set; }
    }

    public class DistributionCenterSummary
    {
        public int DispatchedUnits { get; set; }

        public int PickedUnits { get; set; }

        public decimal AveragePickingTime { get; set; }
    }

    public class DistributionCenterReceivingSummary
    {
        public int ReceivedUnits { get; set; }

        public int Receipts { get; set; }
    }

    /// <summary>
    /// The operations of one kind in one interval: their count, units and average picking time.
    /// </summary>
    public class DcIntervalStatistics
    {
        public DateTime Date { get; set; }

        public int Operations { get; set; }

        public int Units { get; set; }

        public decimal PickingTime { get; set; }
    }
}
