using System;

namespace Now.Entities.Measure
{
    public enum MeasureSummaryPeriods
    {
        Day,
        Week,
        Month,
        Year
    }

    public enum MeasureSummaryType
    {
        Live,
        Buyers
    }

    public enum MeasureBudgetTypes
    {
        DraririxSale,
        BuyersBoard
    }

    /// <summary>
    /// The six columns of the measure data; as a filter, a value that is set keeps only the rows
    /// with that value.
    /// </summary>
    public class MeasureObjectFilter
    {
        public string Region { get; set; }

        public string Site { get; set; }

        public string StockLocation { get; set; }

        public string StockType { get; set; }

        public string Team { get; set; }

        public string TeamCountry { get; set; }
    }

    /// <summary>
    /// One row of a budget or actual file: a date, the six columns and the value.
    /// </summary>
    public class MeasureRecord : MeasureObjectFilter
    {
        public DateTime Date { get; set; }

        public decimal Value { get; set; }
    }

    public class MeasureSummaryRow
    {
        public string Name { get; set; }

        public decimal Budget { get; set; }

        public decimal Actual { get; set; }
    }
}
