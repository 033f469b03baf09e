/*
 * Exposes the JSON HTTP API under /assweb: version lookup, certificate listing or lookup through
 * Collection, certificate authentication and document signing. Each handler returns an already
 * serialized JSON string. Request bodies go through BindData, which unwraps an AsswebException
 * from Nancy's binding wrappers. The bootstrapper's error handler then sees the domain error with
 * its own code instead of wrapping it with 999.
 */
using Pelletra.Assweb.Core.DataContent;
using Pelletra.Assweb.Core.Cryptography;
using Nancy.ModelBinding;
using Nancy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pelletra.Assweb.Core;

namespace Pelletra.Assweb.Service.Module
{
    public class DefaultModule : NancyModule
    {
        public DefaultModule() : base("/assweb")
        {
            Get["/version"] = param =>
                {
                    return GetVersion();
                };

            Get["/certificates"] = param =>
                {
                    return GetCertificate(param);
                };

            // The id is optional, so a bare /certificate also reaches GetCertificate and takes the
            // list-all branch.
            Get["/certificate/{id?}"] = param =>
                {
                    return GetCertificate(param);
                };

            Post["/authenticate"] = param =>
                {
                    return Authenticate(param);
                };

            Post["/sign"] = param =>
                {
                    return Sign(param);
                };
        }

        protected object GetVersion()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();

            // Reports the version of the host executable's assembly, not of this module's library.
            ret.Add("version", Assembly.GetEntryAssembly().GetName().Version.ToString());

            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// Both certificate routes share this handler and are told apart by the request path.
        /// /certificates returns {"certificates": [...]}, while /certificate returns the bare list,
        /// or a single entry when an id is given.
        /// </summary>
        protected object GetCertificate(dynamic param)
        {
            dynamic ret = null;

            // Lower-casing makes /Certificates match too; /certificate/abc does not contain
            // "/certificates", so it falls to the else branch.
            if (Request.Path.ToLower().Contains("/certificates"))
            {
                var collection = new Dictionary<string, object>();

                collection.Add("certificates", Collection.Get());
                ret = collection;
            }
            else
            {
                if (String.IsNullOrEmpty((string)param.id))
                {
                    //Lista todos os certificados
                    ret = Collection.Get();
                }
                else
                {
                    //Busca um certificado especifico
                    ret = Collection.Get((string)param.id);
                }
            }

            return JsonConvert.SerializeObject(ret);
        }

        protected object Authenticate (dynamic param)
        {
            // The body must contain a Certificate; it is bound into Content, and binding failures
            // surface through BindData's unwrapping.
            Content data = this.BindData<Content>();

            data.Certificate.Authenticate();
            // Set only after Authenticate returns; if Authenticate throws, the error pipeline
            // answers and nothing below runs.
            data.Certificate.IsEncodable = true;

            return JsonConvert.SerializeObject(data.Certificate);
        }

        /// <summary>
        /// Accepts either a JSON array of Content items or a single Content object, and signs each
        /// one in order.
        /// </summary>
        protected object Sign(dynamic param)
        {
            Content[] data = new Content[] { };

            //Verificar se veio mais que um certificado para assintura
            //E em seguida, assinar
            Dictionary<string, object> ret = new Dictionary<string, object>();

            try
            {
                // Tries the array shape first. A domain AsswebException propagates as is, and any
                // other binding failure falls back to reading a single object.
                data = this.BindData<Content[]>();
            }
            catch (Exception e) when (!(e is AsswebException))
            {
                data = new Content[] { this.BindData<Content>() };
            }

            foreach (var item in data)
            {
                // Each Document is disposed right after signing. If one Sign throws, the items
                // before it are already signed, the later ones are not, and the client only gets
                // the error.
                using (var doc = new Core.Document(item))
                {
                    doc.Sign();
                }
            }

            // Reached only when every item has signed without throwing.
            ret.Add("success", true);

            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// Binds the request body to T. When the real cause is an AsswebException hidden inside
        /// Nancy's wrappers, it rethrows that exception so its own message and code reach OnError.
        /// </summary>
        protected T BindData<T>()
        {
            T ret = default(T);

            try
            {
                ret = this.Bind<T>();
            }
            catch (ModelBindingException ex)
            {
                var exceptions = (List<PropertyBindingException>)ex.PropertyBindingExceptions;

                if (exceptions.Count > 0)
                {
                    // Only the first property error is inspected, and the AsswebException is
                    // expected two levels down: property binding exception, then its inner, then
                    // the domain exception.
                    if (exceptions[0].InnerException != null && exceptions[0].InnerException.InnerException is AsswebException)
                    {
                        throw exceptions[0].InnerException.InnerException;
                    }
                }

                // Any other binding failure keeps its original ModelBindingException and stack.
                throw;
            }
            catch (TargetInvocationException ex) when (ex.GetBaseException() is AsswebException)
            {
                // O Nancy 1 não embrulha em ModelBindingException os erros ao ler o corpo JSON
                throw ex.GetBaseException();
            }

            return ret;
        }
    }
}
