/*
 * Input formatter that lets actions bind the raw request body as a string when the content type is
 * one of two custom plain-text media types in UTF-8. The whole body is read into memory and
 * returned as the model. A read error becomes a formatter failure rather than an exception.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc.Formatters;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace MivoVel.Application.MediaType;

public class ZSPlainTextMediaType : TextInputFormatter
{
    public ZSPlainTextMediaType()
    {
        // Only these exact content types select this formatter. Other content types fall to the
        // remaining formatters.
        SupportedMediaTypes.Add("text/plain+zsxml");
        SupportedMediaTypes.Add("text/plain+base64");
        SupportedEncodings.Add(Encoding.UTF8);
    }

    public override async Task<InputFormatterResult> ReadRequestBodyAsync(
        InputFormatterContext context,
        Encoding encoding)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // The reader disposes the request body stream when it finishes, so the body cannot be read
        // again later in the request.
        using (var reader = new StreamReader(context.HttpContext.Request.Body, encoding))
        {
            try
            {
                var content = await reader.ReadToEndAsync();
                return await InputFormatterResult.SuccessAsync(content);
            }
            catch (Exception)
            {
                return await InputFormatterResult.FailureAsync();
            }
        }
    }
}
