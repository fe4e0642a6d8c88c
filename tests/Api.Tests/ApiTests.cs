using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// Every test runs through the real program and the database that db/setup.sh made, with
    /// agents of its own, so that what other runs left in the database does not count.
    /// </summary>
    public class ApiTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Inicio = "2026-03-01";
        private const string Fin = "2026-03-31";
        private readonly WebApplicationFactory<Program> factory;
        private readonly HttpClient client;

        public ApiTests(WebApplicationFactory<Program> factory)
        {
            this.factory = factory;
            client = factory.CreateClient();
        }

        private static string Token(string rol)
        {
            string stub = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/token"));
            using (Process proceso = Process.Start(new ProcessStartInfo(stub, rol) { RedirectStandardOutput = true }))
            {
                return proceso.StandardOutput.ReadToEnd().Trim();
            }
        }

        private async Task<HttpResponseMessage> Envia(string ruta, object cuerpo, string rol, HttpClient cliente = null)
        {
            HttpRequestMessage peticion = new HttpRequestMessage(HttpMethod.Post, "api/" + ruta)
            {
                Content = new StringContent(JsonConvert.SerializeObject(cuerpo), Encoding.UTF8, "application/json")
            };
            if (rol != null)
            {
                peticion.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token(rol));
            }
            return await (cliente ?? client).SendAsync(peticion);
        }

        private async Task<JToken> Pide(string ruta, object cuerpo = null)
        {
            HttpResponseMessage respuesta = await Envia(ruta, cuerpo, "Admin");
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return JObject.Parse(await respuesta.Content.ReadAsStringAsync())["Respuesta"];
        }

        private (int Id, string Nombre) Usuario(string rol)
        {
            string nombre = rol + " " + Guid.NewGuid();
            using (MySqlConnection conn = new MySqlConnection(factory.Services.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection")))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("INSERT INTO usuario (nombre, rol) VALUES (@nombre, @rol)", conn);
                cmd.Parameters.AddWithValue("@nombre", nombre);
                cmd.Parameters.AddWithValue("@rol", rol);
                cmd.ExecuteNonQuery();
                return ((int)cmd.LastInsertedId, nombre);
            }
        }

        private Task<JToken> CapturasDe(int usuario, string inicio = "2026-01-01", string fin = "2026-12-31")
        {
            return Pide("Captura/ObtieneCapturasCapturistas", new { FechaInicio = inicio, FechaFin = fin, Capturista = usuario });
        }

        /// <summary>
        /// Stores one capture of the agent a date, Rol Auditor for the first, and gives back what
        /// the agent holds.
        /// </summary>
        private async Task<JToken> Captura(int usuario, params string[] fechas)
        {
            Assert.True((bool)await Pide("Captura/InsertaCapturas", fechas.Select((fecha, i) => new { IdUsuario = usuario, FechaCaptura = fecha, IdEstatus = 1, Rol = i == 0 ? "Auditor" : "Calificador" })));
            return await CapturasDe(usuario);
        }

        private async Task Califica(JToken captura, int calificacion)
        {
            Assert.True((bool)await Pide("Calificacion/ActualizaCalificacion", new { IdCaptura = (int)captura["IdCaptura"], Calificador = 7, FechaCalificacion = "2026-04-02 09:15:00", Calificacion = calificacion, Observacion = "revisada" }));
        }

        [Fact]
        public async Task SinTokenResponde401_yConOtroRol403()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await Envia("Estatus/ObtieneEstatus", null, null)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await Envia("Estatus/ObtieneEstatus", null, "Capturista")).StatusCode);
        }

        [Fact]
        public async Task SinBaseDeDatosCadaRutaResponde500()
        {
            MySqlConnectionStringBuilder puertoCerrado = new MySqlConnectionStringBuilder(factory.Services.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection")) { Port = 1 };
            HttpClient sinBase = factory.WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:DefaultConnection", puertoCerrado.ConnectionString)).CreateClient();
            var rango = new { FechaInicio = Inicio, FechaFin = Fin, Capturista = 1 };
            var captura = new { IdCaptura = 1, IdUsuario = 1, FechaCaptura = Inicio, IdEstatus = 1, Rol = "Auditor" };
            var pregunta = new { IdCaptura = 1, IdPreguntas = 1, Respuesta = true };
            Dictionary<string, object> rutas = new Dictionary<string, object>
            {
                ["Calificacion/ActualizaCalificacion"] = new { IdCaptura = 1, Calificador = 7, FechaCalificacion = "2026-04-02 09:15:00", Calificacion = 80 },
                ["Calificacion/InsertaPreguntas"] = new[] { pregunta },
                ["Calificacion/ObtieneRespuestas"] = pregunta,
                ["Calificacion/ObtieneCalificadores"] = null,
                ["Calificacion/ObtienePromedios"] = rango,
                ["Calificacion/ObtienePreguntasPromedios"] = rango,
                ["Calificacion/ObtieneCapturistasPromedio"] = rango,
                ["Captura/InsertaCapturas"] = new[] { captura },
                ["Captura/ObtieneCapturas"] = rango,
                ["Captura/ObtieneCapturasCapturistas"] = rango,
                ["Captura/ActualizaCaptura"] = captura,
                ["Captura/ActualizaRolCaptura"] = captura,
                ["Estatus/ObtieneEstatus"] = null
            };
            foreach (KeyValuePair<string, object> ruta in rutas)
            {
                HttpResponseMessage respuesta = await Envia(ruta.Key, ruta.Value, "Admin", sinBase);
                Assert.True(respuesta.StatusCode == HttpStatusCode.InternalServerError, ruta.Key + " answered " + respuesta.StatusCode);
                Assert.True((bool)JObject.Parse(await respuesta.Content.ReadAsStringAsync())["Error"]);
            }
        }

        [Fact]
        public async Task ObtieneEstatus_DaLosTresSembrados()
        {
            JToken estatus = await Pide("Estatus/ObtieneEstatus");
            Assert.Equal(new[] { "1 Pendiente", "2 Aprobada", "3 Rechazada" }, estatus.Select(e => e["IdEstatus"] + " " + e["Descripcion"]));
        }

        [Fact]
        public async Task InsertaCapturas_GuardaLasDeDosAgentes_yObtieneCapturasCapturistasDaLasDeUno()
        {
            int a = Usuario("Capturista").Id, b = Usuario("Capturista").Id;
            Assert.True((bool)await Pide("Captura/InsertaCapturas", new[]
            {
                new { IdUsuario = a, FechaCaptura = Inicio, IdEstatus = 1 },
                new { IdUsuario = b, FechaCaptura = "2026-03-15", IdEstatus = 2 },
                new { IdUsuario = a, FechaCaptura = Fin, IdEstatus = 3 }
            }));

            JToken deA = await CapturasDe(a, Inicio, Fin);
            Assert.Equal(new[] { Inicio + " 1", Fin + " 3" }, deA.Select(c => c["FechaCaptura"] + " " + c["IdEstatus"]));
            Assert.All(deA, c => Assert.Equal(a + " 0  0 ", c["IdUsuario"] + " " + c["Calificador"] + " " + c["FechaCalificacion"] + " " + c["Calificacion"] + " " + c["Observacion"]));
            Assert.Single(await CapturasDe(b, Inicio, Fin));

            // The second capture has no date: the route answers 500 and keeps none of the list.
            int c = Usuario("Capturista").Id;
            HttpResponseMessage fallida = await Envia("Captura/InsertaCapturas", new object[] { new { IdUsuario = c, FechaCaptura = Inicio, IdEstatus = 1 }, new { IdUsuario = c, IdEstatus = 1 } }, "Admin");
            Assert.Equal(HttpStatusCode.InternalServerError, fallida.StatusCode);
            Assert.Empty(await CapturasDe(c));
        }

        [Fact]
        public async Task ObtieneCapturas_DaLasDelRango_yNoLaDeFuera()
        {
            JToken deA = await Captura(Usuario("Capturista").Id, "2026-03-10");
            JToken deB = await Captura(Usuario("Capturista").Id, "2026-03-20", "2026-04-01");

            List<int> ids = (await Pide("Captura/ObtieneCapturas", new { FechaInicio = Inicio, FechaFin = Fin })).Select(c => (int)c["IdCaptura"]).ToList();
            Assert.Contains((int)deA[0]["IdCaptura"], ids);
            Assert.Contains((int)deB[0]["IdCaptura"], ids);
            Assert.DoesNotContain((int)deB[1]["IdCaptura"], ids);
        }

        [Fact]
        public async Task ActualizaCaptura_CambiaAgenteFechaYEstatus()
        {
            int b = Usuario("Capturista").Id;
            JToken captura = (await Captura(Usuario("Capturista").Id, "2026-03-10"))[0];

            Assert.True((bool)await Pide("Captura/ActualizaCaptura", new { IdCaptura = (int)captura["IdCaptura"], IdUsuario = b, FechaCaptura = "2026-03-12", IdEstatus = 2 }));
            JToken cambiada = (await CapturasDe(b)).Single();
            Assert.Equal(captura["IdCaptura"] + " 2026-03-12 2", cambiada["IdCaptura"] + " " + cambiada["FechaCaptura"] + " " + cambiada["IdEstatus"]);
        }

        [Fact]
        public async Task ActualizaRolCaptura_CambiaSoloElRol()
        {
            int a = Usuario("Capturista").Id;
            JToken capturas = await Captura(a, "2026-03-10", "2026-03-11");

            Assert.True((bool)await Pide("Captura/ActualizaRolCaptura", new { IdCaptura = (int)capturas[1]["IdCaptura"], Rol = "Auditor" }));
            Assert.Equal(new[] { "Auditor", "Auditor" }, (await CapturasDe(a)).Select(c => (string)c["Rol"]));
        }

        [Fact]
        public async Task ActualizaCalificacion_GuardaLaCalificacion_yConFechaInvalidaResponde500SinGuardarNada()
        {
            int a = Usuario("Capturista").Id;
            JToken capturas = await Captura(a, "2026-03-10", "2026-03-11");

            await Califica(capturas[0], 88);
            HttpResponseMessage invalida = await Envia("Calificacion/ActualizaCalificacion", new { IdCaptura = (int)capturas[1]["IdCaptura"], Calificador = 7, FechaCalificacion = "no es una fecha", Calificacion = 70 }, "Admin");
            Assert.Equal(HttpStatusCode.InternalServerError, invalida.StatusCode);

            JToken leidas = await CapturasDe(a);
            Assert.Equal("7 2026-04-02 09:15:00 88 revisada", leidas[0]["Calificador"] + " " + leidas[0]["FechaCalificacion"] + " " + leidas[0]["Calificacion"] + " " + leidas[0]["Observacion"]);
            Assert.Equal("0  0 ", leidas[1]["Calificador"] + " " + leidas[1]["FechaCalificacion"] + " " + leidas[1]["Calificacion"] + " " + leidas[1]["Observacion"]);
        }

        [Fact]
        public async Task InsertaPreguntas_GuardaLasRespuestas_ObtieneRespuestasLasDa_yUnaSegundaReemplazaLaPrimera()
        {
            int captura = (int)(await Captura(Usuario("Capturista").Id, "2026-03-10"))[0]["IdCaptura"];

            Assert.True((bool)await Pide("Calificacion/InsertaPreguntas", new[]
            {
                new { IdCaptura = captura, IdPreguntas = 1, Respuesta = true },
                new { IdCaptura = captura, IdPreguntas = 2, Respuesta = false },
                new { IdCaptura = captura, IdPreguntas = 3, Respuesta = true }
            }));
            Assert.True((bool)await Pide("Calificacion/InsertaPreguntas", new[] { new { IdCaptura = captura, IdPreguntas = 3, Respuesta = false } }));

            JToken respuestas = await Pide("Calificacion/ObtieneRespuestas", new { IdCaptura = captura });
            Assert.Equal(new[] { "1 True", "2 False", "3 False" }, respuestas.Select(r => r["IdPreguntas"] + " " + r["Respuesta"]));
        }

        [Fact]
        public async Task ObtieneCalificadores_DaCalificadoresYAuditores_yNoCapturistas()
        {
            int calificador = Usuario("Calificador").Id, auditor = Usuario("Auditor").Id, capturista = Usuario("Capturista").Id;

            List<int> ids = (await Pide("Calificacion/ObtieneCalificadores")).Select(c => (int)c["IdUsuario"]).ToList();
            Assert.Contains(calificador, ids);
            Assert.Contains(auditor, ids);
            Assert.DoesNotContain(capturista, ids);
        }

        /// <summary>
        /// Agent a: three captures in the range, the first rated 80 with Rol Auditor, the second 91,
        /// and one rated capture outside the range; agent b: two captures, none rated.
        /// </summary>
        private async Task<((int Id, string Nombre) A, (int Id, string Nombre) B, JToken CapturasA)> Escenario()
        {
            (int Id, string Nombre) a = Usuario("Capturista"), b = Usuario("Capturista");
            JToken capturasA = await Captura(a.Id, "2026-03-05", "2026-03-06", "2026-03-07", "2026-04-01");
            await Califica(capturasA[0], 80);
            await Califica(capturasA[1], 91);
            await Califica(capturasA[3], 10);
            await Captura(b.Id, "2026-03-05", "2026-03-31");
            return (a, b, capturasA);
        }

        [Fact]
        public async Task ObtienePromedios_CuentaLasDelAgenteEnElRango_yDaCerosSinCalificadas()
        {
            var escenario = await Escenario();

            JToken promedios = await Pide("Calificacion/ObtienePromedios", new { FechaInicio = Inicio, FechaFin = Fin, Capturista = escenario.A.Id });
            Assert.Equal("3 2 86 1", promedios["Ventas"] + " " + promedios["Monitoreos"] + " " + promedios["Promedio"] + " " + promedios["MonitoreosAuditor"]);
            promedios = await Pide("Calificacion/ObtienePromedios", new { FechaInicio = Inicio, FechaFin = Fin, Capturista = escenario.B.Id });
            Assert.Equal("2 0 0 0", promedios["Ventas"] + " " + promedios["Monitoreos"] + " " + promedios["Promedio"] + " " + promedios["MonitoreosAuditor"]);
        }

        [Fact]
        public async Task ObtieneCapturistasPromedio_DaUnaFilaPorAgente()
        {
            var escenario = await Escenario();

            JToken filas = await Pide("Calificacion/ObtieneCapturistasPromedio", new { FechaInicio = Inicio, FechaFin = Fin });
            Dictionary<string, string> porNombre = filas.ToDictionary(f => (string)f["Capturista"], f => f["Ventas"] + " " + f["Monitoreos"] + " " + f["Promedio"]);
            Assert.Equal("3 2 85.5", porNombre[escenario.A.Nombre]);
            Assert.Equal("2 0 0", porNombre[escenario.B.Nombre]);
        }

        [Fact]
        public async Task ObtienePreguntasPromedios_PromediaCadaPreguntaEnElRango()
        {
            var escenario = await Escenario();
            int p1 = Random.Shared.Next(1000, int.MaxValue - 1), p2 = p1 + 1;
            int c0 = (int)escenario.CapturasA[0]["IdCaptura"], c1 = (int)escenario.CapturasA[1]["IdCaptura"], fuera = (int)escenario.CapturasA[3]["IdCaptura"];
            Assert.True((bool)await Pide("Calificacion/InsertaPreguntas", new[]
            {
                new { IdCaptura = c0, IdPreguntas = p1, Respuesta = true },
                new { IdCaptura = c1, IdPreguntas = p1, Respuesta = false },
                new { IdCaptura = c0, IdPreguntas = p2, Respuesta = true },
                new { IdCaptura = c1, IdPreguntas = p2, Respuesta = true },
                new { IdCaptura = fuera, IdPreguntas = p2, Respuesta = false }
            }));

            JToken filas = await Pide("Calificacion/ObtienePreguntasPromedios", new { FechaInicio = Inicio, FechaFin = Fin });
            Assert.Equal(new[] { p1 + " 0.5", p2 + " 1" }, filas.Where(f => (int)f["IdPreguntas"] >= p1 && (int)f["IdPreguntas"] <= p2).Select(f => f["IdPreguntas"] + " " + f["Promedio"]));
        }
    }
}
