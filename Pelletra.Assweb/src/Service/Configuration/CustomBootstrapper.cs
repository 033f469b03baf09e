/*
 * Hooks every Nancy request so that responses carry CORS headers for the single configured origin,
 * a JSON content type and a fixed Server header. Errors are turned into a JSON body under the
 * "error" key. Any exception that is not an AsswebException is first wrapped with 999 as its
 * second constructor argument, so the client always receives the same error shape.
 */
using Pelletra.Assweb.Core;
using Nancy;
using Nancy.Conventions;
using Nancy.Responses.Negotiation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Pelletra.Assweb.Service.Configuration
{
    public class CustomBootstrapper : DefaultNancyBootstrapper
    {
        // Origem da página web que pode chamar o serviço (App.config)
        private static readonly string Origin = ConfigurationManager.AppSettings["Origin"];

        protected override void RequestStartup(Nancy.TinyIoc.TinyIoCContainer container, Nancy.Bootstrapper.IPipelines pipelines, NancyContext context)
        {
            // The negotiator is resolved here, once per request, so that the OnError closure below
            // can use it without reaching back into the container.
            IResponseNegotiator negotiator = container.Resolve<IResponseNegotiator>();

            pipelines.AfterRequest.AddItemToEndOfPipeline(c => AfterRequest(c));
            pipelines.OnError.AddItemToEndOfPipeline((c, e) => OnError(c, e, negotiator));
        }

        protected Response OnError(NancyContext context, Exception error, IResponseNegotiator negotiator)
        {
            Dictionary<string, object> responses = new Dictionary<string, object>();

            // Prefers the inner exception's message, so a wrapper such as a
            // TargetInvocationException reports the real cause instead of its own generic text.
            if (!(error is AsswebException))
                error = new AsswebException(error.InnerException == null ? error.Message : error.InnerException.Message, 999);

            responses.Add("error", error);

            // The body is already a JSON string. The headers are repeated here so that error
            // responses also carry the CORS and content-type headers.
            return negotiator.NegotiateResponse(JsonConvert.SerializeObject(responses), context)
                    .WithHeader("Access-Control-Allow-Origin", Origin)
                    .WithHeader("Access-Control-Allow-Headers", "Origin, X-Requested-With, Content-Type, Accept")
                    .WithHeader("Access-Control-Allow-Methods", "POST, GET, PUT, DELETE, OPTIONS")
                    .WithHeader("Content-Type", "application/json; charset=utf-8")
                    .WithHeader("Server", "atass/1.0");
        }

        /// <summary>
        /// Decorates whatever response the route produced. Content-Type is forced to JSON because
        /// the handlers return pre-serialized strings.
        /// </summary>
        protected void AfterRequest(NancyContext context)
        {
            context.Response
                .WithHeader("Access-Control-Allow-Origin", Origin)
                .WithHeader("Access-Control-Allow-Headers", "Origin, X-Requested-With, Content-Type, Accept")
                .WithHeader("Access-Control-Allow-Methods", "POST, GET, PUT, DELETE, OPTIONS")
                .WithHeader("Content-Type", "application/json; charset=utf-8")
                .WithHeader("Server", "atass/1.0");
        }
    }
}
