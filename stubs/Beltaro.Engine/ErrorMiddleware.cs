// Stand-in for the maker's framework Beltaro.Engine: an unhandled exception becomes a JSON error answer (500).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Beltaro.Engine.AspNetCore.Middleware.Error;

public static class LxExceptionMiddlewareExtensions
{
    public static IApplicationBuilder AddLxExceptionMiddleware(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        try
        {
            await next(context);
        }
        catch (Exception ex) when (!context.Response.HasStarted)
        {
            context.Response.Clear();
            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            await context.Response.WriteAsJsonAsync(new { status = 500, error = ex.Message });
        }
    });
}
