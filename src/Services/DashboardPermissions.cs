/*
 * Maps each dashboard feature to a fixed integer permission code, so code can name a permission
 * instead of using its number.
 */
namespace Now.Web.Services
{
    /// <summary>
    /// Every member has an explicit value, so reordering or adding members leaves existing codes
    /// unchanged.
    /// </summary>
    public enum DashboardPermissions
    {
        Consolidation = 228,
        ConsolidationStatistic = 229,
        ConsolidationLocation = 240,
        DistributionCenter = 241,
        RevenueNow = 260,
        RevenueSales = 226,
        RevenueWeekly = 227,
        RevenueOverview = 268,
        MeasureSummary = 269,
        MeasureSummaryLive = 278,
        MeasureSummaryBuyers = 279,
        MeasureFlash = 270,
        MeasureFlashLive = 280,
        MeasureFlashBuyers = 281,
        Recommendations = 271,
        RecommendationsSetup = 272,
        Administration = 273,
    }
}
