/*
 * Gives startup a UseOptions call that adds OptionsMiddleware to the pipeline. Its position among
 * the other middleware depends on where startup calls it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Admin
{
    public static class OptionsMiddlewareExtensions
    {
        public static IApplicationBuilder UseOptions(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<OptionsMiddleware>();
        }
    }
}
