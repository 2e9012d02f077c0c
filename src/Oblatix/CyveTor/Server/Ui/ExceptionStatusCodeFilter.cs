using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Ui;

/// <summary>
/// A missing thing, a refused operation and an invalid request reach the caller as 404, 403 and 400.
/// </summary>
public class ExceptionStatusCodeFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        int? statusCode = context.Exception switch
        {
            NotFoundException => StatusCodes.Status404NotFound,
            OperationNotAuthorizedException => StatusCodes.Status403Forbidden,
            OperationValidationException => StatusCodes.Status400BadRequest,
            _ => null,
        };
        if (statusCode is not null)
        {
            context.Result = new ObjectResult(new { error = context.Exception.Message }) { StatusCode = statusCode };
        }
    }
}
