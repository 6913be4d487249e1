/*
 * Sets up the Swagger document and an operation filter that adds the authentication headers the
 * validation filters read. For each action, the filter looks at attributes on the action method
 * and adds a "key" header, or else "user" and "password" headers, so generated clients send what
 * the filters check.
 */
using System.Reflection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using MivoVel.Filters;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionOpenAPI
    {
        public static void AddDocumentation(this IServiceCollection services)
        {
            // Registers the document and the header filter; both calls add configuration to the
            // same generator options.
            services.AddSwaggerGen(options =>
            {
                options.SwaggerDoc("v1", new OpenApiInfo
                {
                    Version = "v1",
                    Title = "Bravanor Connector API",
                    Description = "An RESTFull API for managing hardware."
                });

                options.OperationFilter<AddRequiredHeaderParameter>();
            });

            services.AddSwaggerGen(c =>
             {
                 // Lets Swagger annotation attributes on actions feed the generated document.
                 c.EnableAnnotations();
             });

        }
    }


    /// <summary>
    /// Documents required headers per action from the validation attributes placed on it.
    /// </summary>
    public class AddRequiredHeaderParameter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Checks only the method's own attributes, not the controller class, and the key case
            // wins: an action marked with both filters documents only "key".
            if (context.MethodInfo.GetCustomAttribute(typeof(KeyValidationFilter)) is KeyValidationFilter keyfilter)
            {
                // Operations without parameters may have a null list, so one is created before
                // adding.
                if (operation.Parameters == null)
                {
                    operation.Parameters = new List<OpenApiParameter>();
                }

                operation.Parameters.Add(new OpenApiParameter
                {
                    Name = "key",
                    In = ParameterLocation.Header,
                    Required = true,
                    Description = "Service key installed"
                });
            }
            else
            {
                // Reached only when no key attribute is present; the global UserValidationFilter
                // instance is not an attribute, so it is not seen here.
                if (context.MethodInfo.GetCustomAttribute(typeof(UserValidationFilter)) is UserValidationFilter permissionFilter)
                {
                    if (operation.Parameters == null)
                    {
                        operation.Parameters = new List<OpenApiParameter>();
                    }

                    operation.Parameters.Add(new OpenApiParameter
                    {
                        Name = "user",
                        In = ParameterLocation.Header,
                        Required = true,
                        Description = "user name for simple authentication"
                    });

                    operation.Parameters.Add(new OpenApiParameter
                    {
                        Name = "password",
                        In = ParameterLocation.Header,
                        Required = true,
                        Description = "password for simple authentication"
                    });
                }
            }

        }
    }
}
