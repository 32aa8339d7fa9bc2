/*
 * Turns exceptions thrown by controller actions into plain-text responses once the action has run.
 * An HttpResponseException keeps its own status code; any other exception becomes a 500, with the
 * stack trace appended only in the Development environment and never for OwnException. Setting
 * ExceptionHandled keeps the exception from propagating further.
 */
using System;
using ElbeZa.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ElbeZa.Helpers;

public class HttpResponseExceptionFilter : IActionFilter, IOrderedFilter
{
    /// <summary>
    /// A high Order places this filter inside filters with lower values, so its after-action code
    /// runs before theirs and sees the exception first.
    /// </summary>
    public int Order { get; set; } = int.MaxValue - 10;

    /// <summary>
    /// Nothing is needed before the action; all work depends on its outcome.
    /// </summary>
    public void OnActionExecuting(ActionExecutingContext context) { }

    public void OnActionExecuted(ActionExecutedContext context)
    {

        if (context.Exception is HttpResponseException exception)
        {
            context.Result = new ContentResult
            {
                Content = Utils.ReadFullErrorMessage(exception),
                ContentType = "text/plain; charset=utf-8",
                StatusCode = (int)(exception.HttpStatusCode)
            };

            context.ExceptionHandled = true;
        }
        else if (context.Exception != null)
        {
            var stackTrace = "";
            // стек вызовов выводим только в среде разработки; для собственных исключений стек вызовов не выводим
            var hostEnvironment = context.HttpContext.RequestServices.GetService<IHostEnvironment>();
            if (!(context.Exception is OwnException) && hostEnvironment != null && hostEnvironment.IsDevelopment())
                stackTrace = Environment.NewLine + context.Exception.StackTrace;
            context.Result = new ContentResult
            {
                Content = Utils.ReadFullErrorMessage(context.Exception) + stackTrace,
                ContentType = "text/plain; charset=utf-8",
                StatusCode = StatusCodes.Status500InternalServerError
            };
            context.ExceptionHandled = true;
        }
    }
}
