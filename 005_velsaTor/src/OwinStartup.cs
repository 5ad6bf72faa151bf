/*
 * Sets up the Web API pipeline for the self-hosted OWIN server: it enables CORS, routes requests
 * as controller/action/optional id, and attaches that configuration to the app.
 */
using Owin;
using System.Web.Http;

namespace velsaTor
{
    public class OwinStartup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            var config = new HttpConfiguration();
            config.EnableCors();
            config.Routes.MapHttpRoute(
                name: "defaultApiRoute",
                routeTemplate: "{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            appBuilder.UseWebApi(config);
        }
    }
}
