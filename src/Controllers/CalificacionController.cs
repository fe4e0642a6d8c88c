/*
 * Exposes the rating data held by CalificacionContext as JSON POST endpoints under
 * api/Calificacion: updating a rating, inserting questions, and several report queries driven by
 * ParametrosReportes. Every action has the same shape. It resolves CalificacionContext from the
 * request's service provider, makes one call on it inside a try block, and turns the outcome into
 * a ContentResult whose body is serialized with Newtonsoft.Json. Success yields status 200 with
 * the returned value wrapped in ResRespuesta, while any exception is logged and answered with
 * status 500 carrying the exception message. No state is kept between requests, since each action
 * builds its own Log and result.
 */
using System;
using System.Collections.Generic;
using Api.Context;
using Api.Models.Calidad;
using Api.Models.Log;
using Api.Models.Respuesta;
using Api.Models.Reportes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Api.Controllers
{
    /// <summary>
    /// Each action's route is appended to api/Calificacion. Because of ApiController, a request
    /// whose bound body fails model validation is answered with an automatic 400 before the action
    /// code runs.
    /// </summary>
    [EnableCors("APICorsPolicy")]
    [Route("api/Calificacion")]
    [ApiController]
    public class CalificacionController : ControllerBase
    {
        /// <summary>
        /// Updates one rating. The success body is always ResRespuesta&lt;bool&gt; holding true,
        /// because success is inferred only from the context call finishing without an exception,
        /// and any value it might return is not read.
        /// </summary>
        [Route("ActualizaCalificacion")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ActualizaCalificacion([FromBody] CalificacionPeticion calificacion)
        {
            // Left unassigned here because both the try and the catch branch assign it, which
            // satisfies the compiler's definite-assignment check before the single return.
            ActionResult result;
            Log log = new Log();

            // The context is fetched per request through the service provider rather than through
            // a constructor parameter, so it must be registered under the CalificacionContext type
            // for the cast to yield a usable instance.
            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));

            // Only the context call and the building of the success response are guarded, so any
            // exception they raise becomes the 500 response below instead of propagating to the
            // framework.
            try
            {
                calificacionContext.ActualizaCalificacion(calificacion);

                // ContentResult writes the already serialized string as is. The JSON shape is
                // therefore decided by Newtonsoft.Json and the ResRespuesta wrapper, not by the
                // framework's configured output formatter.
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
                // Every failure in this controller passes 3 as the second argument. The message
                // prefix names the controller and action, so each log entry can be traced to its
                // endpoint.
                log.RegistraLog("CalificacionController-ActualizaCalificacion, Error: " + ex.Message, 3);
                // The error wrapper gets true as its first argument and the raw exception text as
                // its second, so the client receives ex.Message in the body together with status
                // 500.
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
        /// Inserts a whole list of questions through one context call. The client sees a single 200
        /// or 500 for the entire list, whatever the context does with individual items.
        /// </summary>
        [Route("InsertaPreguntas")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult InsertaPreguntas([FromBody] List<Pregunta> preguntas)
        {
            ActionResult result;
            Log log = new Log();

            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));

            try
            {
                calificacionContext.InsertaPreguntas(preguntas);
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
                log.RegistraLog("CalificacionController-InsertaPreguntas, Error: " + ex.Message, 3);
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
        /// Reads data but is still a POST with a body. The posted Pregunta is handed whole to the
        /// context as its lookup argument, and the returned list of Pregunta is wrapped unchanged,
        /// so an empty list still gives a 200.
        /// </summary>
        [Route("ObtieneRespuestas")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtieneRespuestas([FromBody] Pregunta pregunta)
        {
            ActionResult result;
            Log log = new Log();

            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));
            try
            {
                List<Pregunta> listaPreguntas = calificacionContext.ObtieneRespuestas(pregunta);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuesta<List<Pregunta>>(listaPreguntas)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CalificacionController-ObtieneRespuestas, Error: " + ex.Message, 3);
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
        /// Takes no parameters and binds no body, so every caller gets the same list of raters from
        /// the context.
        /// </summary>
        [Route("ObtieneCalificadores")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtieneCalificadores()
        {
            ActionResult result;
            Log log = new Log();

            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));

            try
            {
                List<Calificadores> calificadores = calificacionContext.ObtieneCalificadores();

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<List<Calificadores>>(calificadores)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CalificacionController-ObtieneCalificadores, Error: " + ex.Message, 3);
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
        /// The three report actions share the ParametrosReportes body and differ only in which
        /// context method they call and what they wrap. This one wraps a single Promedios object.
        /// </summary>
        [Route("ObtienePromedios")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtienePromedios([FromBody] ParametrosReportes parametrosReportes)
        {
            ActionResult result;
            Log log = new Log();

            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));

            try
            {
                Promedios promedios = calificacionContext.ObtienePromedios(parametrosReportes);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<Promedios>(promedios)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CalificacionController-ObtienePromedios, Error: " + ex.Message, 3);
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
        /// Passes the report parameters straight through and wraps the PreguntaPromedio list as
        /// returned, with no filtering or sorting here.
        /// </summary>
        [Route("ObtienePreguntasPromedios")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtienePreguntasPromedios([FromBody] ParametrosReportes parametrosReportes)
        {
            ActionResult result;
            Log log = new Log();

            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));

            try
            {
                List<PreguntaPromedio> preguntaPromedio = calificacionContext.ObtienePreguntasPromedios(parametrosReportes);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<List<PreguntaPromedio>>(preguntaPromedio)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CalificacionController-ObtienePreguntasPromedios, Error: " + ex.Message, 3);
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
        /// Last of the report actions: the CapturistasPromedio list comes from the context for the
        /// same ParametrosReportes and is returned under the same ResRespuesta wrapper and 200
        /// status.
        /// </summary>
        [Route("ObtieneCapturistasPromedio")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtieneCapturistasPromedio([FromBody] ParametrosReportes parametrosReportes)
        {
            ActionResult result;
            Log log = new Log();

            CalificacionContext calificacionContext = (CalificacionContext)HttpContext.RequestServices.GetService(typeof(CalificacionContext));

            try
            {
                List<CapturistasPromedio> capturistasPromedio = calificacionContext.ObtieneCapturistasPromedio(parametrosReportes);

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                        new ResRespuesta<List<CapturistasPromedio>>(capturistasPromedio)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("CalificacionController-ObtieneCapturistasPromedio, Error: " + ex.Message, 3);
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

    }
}
