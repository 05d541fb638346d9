using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DraririxKernel;
using Now.Entities;
using Now.Entities.Measure;
using Now.Web;

namespace Now.Repositories
{
    /// <summary>
    /// Reads the plain data files: CSV with a header row of the record's property names, then a
    /// row a record, dates as yyyy-MM-dd HH:mm and numbers with a dot.
    /// </summary>
    public static class DataRepository
    {
        public static List<T> ReadFile<T>(string path) where T : new()
        {
            var lines = File.ReadAllLines(path).Where(line => line.Trim().Length > 0).ToArray();
            var properties = lines[0].Split(',').Select(name => typeof(T).GetProperty(name.Trim())).ToArray();
            return lines.Skip(1).Select(line =>
            {
                var item = new T();
                var values = line.Split(',');
                for (var i = 0; i < properties.Length; i++)
                    properties[i].SetValue(item, Convert.ChangeType(values[i].Trim(), properties[i].PropertyType, CultureInfo.InvariantCulture));
                return item;
            }).ToList();
        }

        /// <summary>
        /// A file of the data folder setting.
        /// </summary>
        public static List<T> Read<T>(string fileName) where T : new()
        {
            return ReadFile<T>(Path.Combine(NowWebConfig.DataFolder(DraririxConfig.AppSettings), fileName));
        }

        public static List<Order> GetOrders()
        {
            return Read<Order>("orders.csv");
        }

        public static List<Dispatch> GetDispatches()
        {
            return Read<Dispatch>("dispatches.csv");
        }

        public static List<WarehouseOperation> GetWarehouseOperations()
        {
            return Read<WarehouseOperation>("warehouse-operations.csv");
        }

        /// <summary>
        /// The live measure actuals (budgetType null) or the live budget of that type.
        /// </summary>
        public static List<MeasureRecord> GetLiveMeasures(MeasureBudgetTypes? budgetType)
        {
            return Read<MeasureRecord>(budgetType == null ? "measure-live-actual.csv" : "measure-live-budget-" + budgetType + ".csv");
        }
    }
}
