/*
 * Builds the MVC route table, where order decides matching. Requests for .axd files are ignored,
 * then attribute routes are added with two extra inline constraints, then conventional routes are
 * tried top to bottom and the first match wins. DC routes with more fixed segments sit above
 * broader ones that would also match. The root, Dashboards and Default routes all fall back to the
 * MvcHelper landing controller and page.
 */
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Mvc.Routing;

namespace Now.Web
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Leaves .axd requests, with any trailing path, to ASP.NET; without this, the
            // catch-all routes below would read a name like x.axd as an action or controller.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Adds the names values and enum to the built-in inline constraint names, mapped to
            // the two DraririxKernel types, so attribute route templates can use them.
            var constraintResolver = new DefaultInlineConstraintResolver();
            constraintResolver.ConstraintMap.Add("values", typeof(DraririxKernel.Web.MVC.ValuesConstraint));
            constraintResolver.ConstraintMap.Add("enum", typeof(DraririxKernel.Web.MVC.EnumConstraint));
            // Attribute routes go in ahead of every conventional route, and the constraint map
            // must be filled before this call reads their templates.
            routes.MapMvcAttributeRoutes(constraintResolver);

            // The literal first segment claims Authentication/... before the Dashboards route
            // would read Authentication as an action and the next segment as id.
            routes.MapRoute(
                name: "Authentication",
                url: "Authentication/{action}/{id}",
                defaults: new { controller = "Authentication", action = "Index", id = UrlParameter.Optional }
            );

            // Matches only the empty path, sending the site root to the landing controller and
            // page.
            routes.MapRoute(
                name: "RedirectRoot",
                url: "",
                defaults: new { controller = DraririxKernel.Web.MVC.MvcHelper.LandingController, action = DraririxKernel.Web.MVC.MvcHelper.LandingPage }
            );

            routes.MapRoute(
                name: "DistributionCenter Dispatch Statistics",
                url: "DC/Dispatch/Statistics/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcDispatchStatistics", locationCode = UrlParameter.Optional }
            );

            // The URL says Sorting, but the action is DcPickingStatistics.
            routes.MapRoute(
                name: "DistributionCenter Sorting Statistics",
                url: "DC/Sorting/Statistics/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcPickingStatistics", locationCode = UrlParameter.Optional }
            );

            // The URL says SortingTime, but the action is DcPickingTimeStatistics.
            routes.MapRoute(
                name: "DistributionCenter Sorting Time Statistics",
                url: "DC/SortingTime/Statistics/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcPickingTimeStatistics", locationCode = UrlParameter.Optional }
            );

            // Both trailing segments are optional, but rangeName comes first, so
            // DC/Receiving/Historical/X gives rangeName X and no locationCode.
            routes.MapRoute(
                name: "DcReceivingHistorical",
                url: "DC/Receiving/Historical/{rangeName}/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcReceivingHistorical", rangeName = UrlParameter.Optional, locationCode = UrlParameter.Optional }
            );

            routes.MapRoute(
                name: "DistributionCenter Receiving Statistics",
                url: "DC/Receiving/Statistics/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcReceivingStatistics", locationCode = UrlParameter.Optional }
            );
    
            // Must follow the Receiving statistics and historical routes; tried first, it would
            // take DC/Receiving/Statistics as DcReceivingNow with locationCode Statistics.
            routes.MapRoute(
                name: "DistributionCenterReceiving",
                url: "DC/Receiving/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcReceivingNow", locationCode = UrlParameter.Optional }
            );

            routes.MapRoute(
                name: "DcHistorical",
                url: "DC/Historical/{rangeName}/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcHistorical", rangeName = UrlParameter.Optional, locationCode = UrlParameter.Optional }
            );

            // Comes last among the DC routes, because its one optional segment would otherwise
            // take DC/Historical as DcNow with locationCode Historical.
            routes.MapRoute(
                name: "DistributionCenter",
                url: "DC/{locationCode}",
                defaults: new { controller = "DistributionCenter", action = "DcNow", locationCode = UrlParameter.Optional }
            );

            // Names the URL for link generation; ErrorController's attribute route serves it, as
            // MVC lets no conventional route reach an attribute-routed action.
            routes.MapRoute(
                name: "Shared",
                url: "Shared/PermissionDenied",
                defaults: new { controller = "Error", action = "PermissionDenied" }
            );

            //Use final to ensure normal controller routing for Dashboards.
            routes.MapRoute(
                name: "Dashboards",
                url: "{action}/{id}",
                defaults: new { controller = DraririxKernel.Web.MVC.MvcHelper.LandingController, action = DraririxKernel.Web.MVC.MvcHelper.LandingPage, id = UrlParameter.Optional }
            );

            // The BrowserRedirect actions redirect through this route; below the Dashboards
            // catch-all, it takes no URL from it.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = DraririxKernel.Web.MVC.MvcHelper.LandingController, action = DraririxKernel.Web.MVC.MvcHelper.LandingPage, id = UrlParameter.Optional }
            );
        }
    }
}
