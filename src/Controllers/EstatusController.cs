/*
 * Returns the list of Estatus records from EstatusContext as a JSON POST endpoint at
 * api/Estatus/ObtieneEstatus, restricted by the Admin policy. It follows the same resolve, call,
 * and wrap pattern: 200 with a ResRespuesta wrapper on success, and 500 with the logged exception
 * message on failure.
 */
using System;
using System.Collections.Generic;
using Api.Context;
using Api.Models.Estatus;
using Api.Models.Log;
using Api.Models.Respuesta;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Api.Controllers
{
    [EnableCors("APICorsPolicy")]
    [Route("api/Estatus")]
    [ApiController]
    public class EstatusController : ControllerBase
    {
        /// <summary>
        /// Takes no parameters and binds no body, so every authorized caller receives the same
        /// list. An empty list is still returned with status 200.
        /// </summary>
        [Route("ObtieneEstatus")]
        [HttpPost]
        [Authorize(Policy = "Admin")]
        public ActionResult ObtieneEstatus()
        {
            ActionResult result;
            Log log = new Log();

            EstatusContext estatusContext = (EstatusContext)HttpContext.RequestServices.GetService(typeof(EstatusContext));

            try
            {
                List<Estatus> estatus = estatusContext.ObtieneEstatus();

                result = new ContentResult()
                {
                    Content = JsonConvert.SerializeObject
                    (
                         new ResRespuesta<List<Estatus>>(estatus)
                    ),
                    ContentType = "application/json",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                log.RegistraLog("EstatusController-ObtieneEstatus, Error: " + ex.Message, 3);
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
