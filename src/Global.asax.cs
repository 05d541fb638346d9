/*
 * On start, registers MVC filters and routes, then builds an Autofac container with every
 * controller in this assembly and three single-instance services, and makes it MVC's dependency
 * resolver. It also keys output caching of measure answers on the application's "MeasureKey"
 * value.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Integration.Mvc;
using DraririxKernel.Authentication;
using DraririxKernel.Web.MVC;
using DraririxSale.Authentication;
using Now.Business.Clients;
using Now.Web.Services;

namespace Now.Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            var builder = new ContainerBuilder();
            builder.RegisterControllers(typeof(MvcApplication).Assembly);
            builder.RegisterType<LoginService>().As<ILoginService>().SingleInstance();
            // SingleInstance makes one object serve every request for the life of the application.
            builder.RegisterType<WarehouseServiceClient>().As<IWarehouseServiceClient>().SingleInstance();
            // ApiController and AuthenticationController cast the provider to DashboardsPermissionService.
            builder.RegisterType<DashboardsPermissionService>().As<IPermissionProvider>().SingleInstance();
            // Controllers resolve through this container only from here on, so every registration
            // must come before Build.
            DependencyResolver.SetResolver(new AutofacDependencyResolver(builder.Build()));
        }

        /// <summary>
        /// "MeasureKey" varies the cached measure answers by the key that each upload renews.
        /// </summary>
        public override string GetVaryByCustomString(HttpContext context, string custom)
        {
            return custom == "MeasureKey" ? Convert.ToString(Application["MeasureKey"]) : base.GetVaryByCustomString(context, custom);
        }
    }
}
