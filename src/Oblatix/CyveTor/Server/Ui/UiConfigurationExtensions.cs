/*
 * Adds middleware that authenticates posts routed to the UiRequests controller's Post action. It
 * looks up the type named by the requestName route value, and if that type's UiRequest attribute
 * asks for any access, it authenticates against the default authorization policy. It never rejects
 * the request, and the pipeline continues either way. The middleware reads route data, so UseUi
 * only has an effect when added after routing.
 */
using System;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.Ui
{
    public static class UiConfigurationExtensions
    {
        public static IApplicationBuilder UseUi(this IApplicationBuilder app)
        {
            return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
        }
    }

    public class UiRequestAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;

        public UiRequestAuthenticationMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            // If routing has not populated route values, the name is null and the request passes
            // through untouched.
            var uiRequest = GetUiRequestName(context.GetRouteData());
            if (uiRequest is not null)
            {
                await AuthenticateUiRequestAsync(context, uiRequest);
            }

            await _next.Invoke(context);
        }

        private static string? GetUiRequestName(RouteData routeData)
        {
            // All three route values must match and requestName must be a string; for example,
            // controller UiRequests, action Post and requestName X yields X.
            if (routeData.Values["controller"] as string == "UiRequests" && routeData.Values["action"] as string == "Post" && routeData.Values["requestName"] is string uiRequestName)
            {
                return uiRequestName;
            }

            return null;
        }

        private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
        {
            var requestTypeCache = context.RequestServices.GetRequiredService<RequestTypeCache>();
            var requestType = requestTypeCache.GetType(requestName);
            var requestTypeAttribute = requestType?.GetCustomAttribute<UiRequestAttribute>(false);
            // Unknown request names, types without the attribute (inherited attributes are not
            // considered) and access None all skip authentication.
            if (requestTypeAttribute is null || requestTypeAttribute.Access == UiRequestAccess.None)
            {
                return;
            }

            var authorizationPolicyProvider = context.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>();
            var policy = await authorizationPolicyProvider.GetDefaultPolicyAsync();

            var policyEvaluator = context.RequestServices.GetRequiredService<IPolicyEvaluator>();
            // The result is discarded; the call is made so the policy's authentication schemes set
            // the context's user before later middleware runs.
            await policyEvaluator.AuthenticateAsync(policy, context);
        }
    }
}
