/*
 * Turns exceptions thrown by MVC actions into plain-text UTF-8 responses. An HttpResponseException
 * keeps the status code it carries, and any other exception becomes a 500. In both cases the body
 * is Utils.ReadFullErrorMessage of the exception, and the exception is marked handled so it goes
 * no further.
 */
using ElbeZa.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ElbeZa.Helpers
{
    public class HttpResponseExceptionFilter : IActionFilter, IOrderedFilter
    {
        /// <summary>
        /// A high Order makes this filter innermost among action filters, so its OnActionExecuted
        /// runs first after the action and sees the exception before the others do.
        /// </summary>
        public int Order { get; set; } = int.MaxValue - 10;

        public void OnActionExecuting(ActionExecutingContext context) {}

        public void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.Exception is HttpResponseException httpResponseException)
            {
                context.Result = new ContentResult()
                {
                    Content = Utils.ReadFullErrorMessage(httpResponseException),
                    ContentType = "text/plain; charset=utf-8",
                    StatusCode = (int)httpResponseException.HttpStatusCode
                };
                context.ExceptionHandled = true;
            } 
            else if (context.Exception != null)
            {
                context.Result = new ContentResult
                {
                    Content = Utils.ReadFullErrorMessage(context.Exception),
                    ContentType = "text/plain; charset=utf-8",
                    StatusCode = 500
                };
                context.ExceptionHandled = true;
            }

        }
    }
}
