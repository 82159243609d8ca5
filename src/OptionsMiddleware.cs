/*
 * Answers every OPTIONS request itself with CORS preflight headers and a 200 "OK" body, without
 * calling the rest of the pipeline. Any other method passes on unchanged.
 */
using Microsoft.AspNetCore.Http;

namespace Admin
{
    public class OptionsMiddleware
    {
        private readonly RequestDelegate _next;

        public OptionsMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task Invoke(HttpContext context)
        {
            if (context.Request.Method != "OPTIONS")
            {
                return _next(context);
            }
            // The request's Origin is echoed back because browsers refuse a wildcard origin when
            // credentials are allowed.
            context.Response.Headers["Access-Control-Allow-Origin"] = context.Request.Headers["Origin"];
            context.Response.Headers["Access-Control-Allow-Headers"] = "Origin, X-Requested-With, Content-Type, Accept";
            context.Response.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";
            context.Response.Headers["Access-Control-Allow-Credentials"] = "true";
            context.Response.StatusCode = 200;
            return context.Response.WriteAsync("OK");
        }
    }
}
