/*
 * Exposes capture records held by CapturaContext as JSON POST endpoints under api/Captura: bulk
 * insertion, two searches driven by BusquedaCaptura, and two kinds of update. Each action resolves
 * CapturaContext from the request's service provider, makes one call on it inside a try block, and
 * serializes the outcome with Newtonsoft.Json into a ContentResult. Success answers 200 with a
 * ResRespuesta wrapper, and any exception is logged and answered 500 with the exception message in
 * a ResRespuestaError wrapper.
 */
using System;
using System.Collections.Generic;
using Api.Context;
using Api.Models.Captura;
using Api.Models.Log;
using Api.Models.Respuesta;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Api.Controllers
{
    /// <summary>
    /// All actions require the Admin policy and the APICorsPolicy CORS policy. ApiController
    /// rejects invalid bound bodies with an automatic 400 before an action runs.
    /// </summary>
    [EnableCors("APICorsPolicy")]
    [Route("api/Captura")]
    [ApiController]
    public class CapturaController : ControllerBase
    {
        /// <summary>
        /// Inserts the whole posted list through one context call. The response is a single 200
        /// carrying true, or a single 500, never a per-item result.
        /// </summary>
        [Route("InsertaCapturas")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult InsertaCapturas([FromBody] List<Captura> capturas)
        {
            ActionResult result;
            Log log = new Log();

            // Resolved per request from the service provider, so CapturaContext must be registered
            // under its own type for the cast to give a usable instance.
            CapturaContext capturaContext = (CapturaContext)HttpContext.RequestServices.GetService(typeof(CapturaContext));

            try
            {
                capturaContext.InsertaCapturas(capturas);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<bool>(true)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                // Passes 3 as the second argument, as every failure branch in this file does. The
                // prefix identifies the controller and action in the log.
                log.RegistraLog("CapturaController-InsertaCaptura, Error: " + ex.Message, 3);
                // The client receives the raw exception message in the body, with true as the
                // wrapper's first argument and status 500.
                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuestaError<bool, string>(true, ex.Message)
                    ),
                    ContentType = "application/json",
                    StatusCode = 500
                };
            }
            return result;
        }

        /// <summary>
        /// Both search actions take the same BusquedaCaptura body and wrap a List&lt;Captura&gt;.
        /// They differ only in the context method that interprets the criteria.
        /// </summary>
        [Route("ObtieneCapturasCapturistas")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtieneCapturasCapturistas([FromBody] BusquedaCaptura busquedaCaptura)
        {
            ActionResult result;
            Log log = new Log();

            CapturaContext capturaContext = (CapturaContext)HttpContext.RequestServices.GetService(typeof(CapturaContext));

            try
            {
                // The list is wrapped as returned, so an empty result still yields status 200
                // rather than 404.
                List<Captura> capturas = capturaContext.ObtieneCapturasCapturistas(busquedaCaptura);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<List<Captura>>(capturas)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CapturaController-ObtieneCapturasCapturistas, Error: " + ex.Message, 3);
                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuestaError<bool, string>(true, ex.Message)
                    ),
                    ContentType = "application/json",
                    StatusCode = 500
                };
            }
            return result;
        }

        /// <summary>
        /// Uses the same criteria type as ObtieneCapturasCapturistas but calls ObtieneCapturas, so
        /// any difference in which records come back lies in the context.
        /// </summary>
        [Route("ObtieneCapturas")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtieneCapturas([FromBody] BusquedaCaptura busquedaCaptura)
        {
            ActionResult result;
            Log log = new Log();

            CapturaContext capturaContext = (CapturaContext)HttpContext.RequestServices.GetService(typeof(CapturaContext));
            try
            {
                List<Captura> capturas = capturaContext.ObtieneCapturas(busquedaCaptura);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuesta<List<Captura>>(capturas)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CapturaController-ObtieneCapturas, Error: " + ex.Message, 3);
                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuestaError<bool, string>(true, ex.Message)
                    ),
                    ContentType = "application/json",
                    StatusCode = 500
                };
            }
            return result;
        }

        /// <summary>
        /// Updates a capture. As with the insert, success is inferred from the context call
        /// finishing without an exception, and the body always carries true.
        /// </summary>
        [Route("ActualizaCaptura")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ActualizaCaptura([FromBody] Captura captura)
        {
            ActionResult result;
            Log log = new Log();

            CapturaContext capturaContext = (CapturaContext)HttpContext.RequestServices.GetService(typeof(CapturaContext));

            try
            {
                capturaContext.ActualizaCaptura(captura);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<bool>(true)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CapturaController-ActualizaCaptura, Error: " + ex.Message, 3);
                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuestaError<bool, string>(true, ex.Message)
                    ),
                    ContentType = "application/json",
                    StatusCode = 500
                };
            }
            return result;
        }

        /// <summary>
        /// Takes the same Captura body as ActualizaCaptura but calls a separate context method.
        /// Which fields each update uses is decided there, not here.
        /// </summary>
        [Route("ActualizaRolCaptura")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ActualizaRolCaptura([FromBody] Captura captura)
        {
            ActionResult result;
            Log log = new Log();

            CapturaContext capturaContext = (CapturaContext)HttpContext.RequestServices.GetService(typeof(CapturaContext));

            try
            {
                capturaContext.ActualizaRolCaptura(captura);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<bool>(true)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CapturaController-ActualizaRolCaptura, Error: " + ex.Message, 3);
                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuestaError<bool, string>(true, ex.Message)
                    ),
                    ContentType = "application/json",
                    StatusCode = 500
                };
            }
            // Single exit point for both outcomes, because the result is assigned in exactly one
            // of the two branches.
            return result;
        }
    }

}
