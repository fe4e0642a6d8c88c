/*
 * Wraps MySQL stored procedures for a rating workflow: saving a rating on a capture, storing and
 * reading back its per-question answers, listing reviewers, and building report averages for a
 * date range. Every public method builds a fresh connection from ConnectionString, opens it, runs
 * one stored procedure with input parameters, and either returns nothing or maps reader rows into
 * model objects by turning each column into text and parsing it. Apart from the connection string
 * and the logger, no state is shared, and no connection is held between calls, so the methods can
 * be called in any order.
 */
using System;
using System.Collections.Generic;
using Api.Models.Calidad;
using Api.Models.Log;
using Api.Models.Reportes;
using MySql.Data.MySqlClient;

namespace Api.Context {
    public class CalificacionContext {
        /// <summary>
        /// Read by GetConnection on every call, so changing it affects only calls made afterwards.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// A single logger instance serves all methods; every catch below writes to it with level 3
        /// and then passes the error on to the caller.
        /// </summary>
        public Log log = new Log ();

        /// <summary>
        /// Only stores the string; a bad connection string is not detected here but at the first
        /// conn.Open inside a method, where it is logged and rethrown.
        /// </summary>
        public CalificacionContext (string connectionString) {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns a new, unopened connection; each caller opens it and disposes it through its own
        /// using block.
        /// </summary>
        private MySqlConnection GetConnection () {
            return new MySqlConnection (ConnectionString);
        }

        /// <summary>
        /// Sends the five rating fields to sp_actualiza_calificacion. The affected-row count from
        /// ExecuteNonQuery is discarded, so this method cannot tell the caller whether any row
        /// actually changed.
        /// </summary>
        public void ActualizaCalificacion (CalificacionPeticion calificacion) {
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    // Opening inside the try means an unreachable server or bad credentials are
                    // logged like any other failure.
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_actualiza_calificacion";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue ("@p_id_captura", calificacion.IdCaptura);
                    cmd.Parameters["@p_id_captura"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_calificador", calificacion.Calificador);
                    cmd.Parameters["@p_calificador"].Direction = System.Data.ParameterDirection.Input;

                    // Convert.ToDateTime parses using the server's current culture; a string in
                    // another day/month order is misread or throws, and the throw is logged below
                    // and passed on, so nothing is saved and the caller is told.
                    cmd.Parameters.AddWithValue ("@p_fecha_calificacion", Convert.ToDateTime (calificacion.FechaCalificacion));
                    cmd.Parameters["@p_fecha_calificacion"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_calificacion", calificacion.Calificacion);
                    cmd.Parameters["@p_calificacion"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_observacion", calificacion.Observacion);
                    cmd.Parameters["@p_observacion"].Direction = System.Data.ParameterDirection.Input;

                    cmd.ExecuteNonQuery ();

                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-ActualizaCalificacion, Error: " + ex.Message, 3);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs sp_inserta_preguntas once per item, in list order. Each item sends its own
        /// IdCaptura, so one call may hold answers for different captures. An empty list still
        /// opens a connection and commits an empty transaction, writing nothing.
        /// </summary>
        public void InsertaPreguntas (List<Pregunta> preguntas) {
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    // The transaction is reached only through cmd.Transaction, which is why the
                    // commit below goes through the command rather than a separate variable.
                    cmd.Transaction = conn.BeginTransaction ();
                    cmd.CommandText = "sp_inserta_preguntas";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // One open connection, transaction and command serve every answer; clearing the
                    // parameters each pass keeps AddWithValue from failing on a name already added
                    // by the previous answer.
                    foreach (Pregunta pregunta in preguntas) {
                        cmd.Parameters.Clear ();

                        cmd.Parameters.AddWithValue ("@p_id_captura", pregunta.IdCaptura);
                        cmd.Parameters["@p_id_captura"].Direction = System.Data.ParameterDirection.Input;

                        cmd.Parameters.AddWithValue ("@p_id_preguntas", pregunta.IdPreguntas);
                        cmd.Parameters["@p_id_preguntas"].Direction = System.Data.ParameterDirection.Input;

                        cmd.Parameters.AddWithValue ("@p_respuesta", pregunta.Respuesta);
                        cmd.Parameters["@p_respuesta"].Direction = System.Data.ParameterDirection.Input;

                        cmd.ExecuteNonQuery ();
                    }
                    // Nothing is kept unless every answer went in: closing the connection without
                    // this commit rolls the list back.
                    cmd.Transaction.Commit ();
                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-InsertaPreguntas, Error: " + ex.Message, 3);
                    throw;
                }
            }
        }

        /// <summary>
        /// Only IdCaptura of the argument is sent. Each returned item carries just IdPreguntas and
        /// Respuesta, and its other fields keep their defaults. A capture with no stored answers
        /// gives an empty list.
        /// </summary>
        public List<Pregunta> ObtieneRespuestas (Pregunta pregunta) {
            List<Pregunta> lstPreguntas = new List<Pregunta> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_respuestas";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue ("@p_id_captura", pregunta.IdCaptura);
                    cmd.Parameters["@p_id_captura"].Direction = System.Data.ParameterDirection.Input;

                    // Rows are mapped as they are read, but a single row whose id_preguntas is not
                    // integer text makes Int32.Parse throw. The whole call then fails and returns
                    // no list.
                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            // Respuesta is true only when the column text is exactly "1"; "0",
                            // "true" or the text of a NULL all give false.
                            lstPreguntas.Add (new Pregunta (){
                                IdPreguntas = Int32.Parse(result["id_preguntas"].ToString ()),
                                Respuesta = result["respuesta"].ToString ().Equals("1")
                            });
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-ObtieneRespuestas, Error: " + ex.Message, 3);
                    throw;
                }
                // Reached only when no exception was thrown; returning inside the using still
                // disposes the connection.
                return lstPreguntas;
            }
        }

        /// <summary>
        /// Returns every reviewer the procedure lists; an error is passed on to the caller rather
        /// than a partial or empty list.
        /// </summary>
        public List<Calificadores> ObtieneCalificadores () {
            List<Calificadores> lstCalificadores = new List<Calificadores> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_calificadores";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            // A NULL or non-numeric id_usuario makes Int32.Parse throw, which
                            // fails the whole list as the summary above describes.
                            lstCalificadores.Add (new Calificadores (){
                                IdUsuario = Int32.Parse(result["id_usuario"].ToString ()),
                                Nombre = result["nombre"].ToString ()
                            });
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-ObtieneCalificadores, Error: " + ex.Message, 3);
                    throw;
                }
                return lstCalificadores;
            }
        }

        public Promedios ObtienePromedios (ParametrosReportes parametrosReportes) {
            Promedios promedios = new Promedios ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_promedios";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    
                    // AddWithValue takes the MySQL parameter type from the runtime value of
                    // FechaInicio and FechaFin, so the procedure receives whatever those
                    // properties hold.
                    cmd.Parameters.AddWithValue ("@p_fecha_inicio", parametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_fecha_fin", parametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_id_usuario", parametrosReportes.Capturista);
                    cmd.Parameters["@p_id_usuario"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            // Int32.Parse rejects NULL text, so any of these four columns coming
                            // back NULL fails the whole call.
                            promedios.Ventas = Int32.Parse(result["ventas"].ToString ());
                            promedios.Monitoreos = Int32.Parse(result["monitoreos"].ToString ());
                            // Parsed as an integer, so "promedio" must come back from the
                            // procedure as a whole number; a decimal text such as "87.5" throws
                            // here, is logged, and is passed on to the caller.
                            promedios.Promedio = Int32.Parse (result["promedio"].ToString ());
                            promedios.MonitoreosAuditor = Int32.Parse (result["monitoreos_auditor"].ToString ());
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-ObtienePromedios, Error: " + ex.Message, 3);
                    throw;
                }
                // Returned even when the reader had no rows; a caller cannot tell an empty period
                // from one whose totals are all zero.
                return promedios;
            }
        }

        /// <summary>
        /// Filters only by date range, with no user parameter, unlike ObtienePromedios. Gives one
        /// PreguntaPromedio per row, in the order the procedure returns them.
        /// </summary>
        public List<PreguntaPromedio> ObtienePreguntasPromedios (ParametrosReportes parametrosReportes) {
            List<PreguntaPromedio> lstPreguntas = new List<PreguntaPromedio> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_preguntas_promedio";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    
                    cmd.Parameters.AddWithValue ("@p_fecha_inicio", parametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_fecha_fin", parametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            lstPreguntas.Add(new PreguntaPromedio(){
                                IdPreguntas = Int32.Parse(result["id_preguntas"].ToString()),
                                Promedio = float.Parse(result["promedio"].ToString())
                            });
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-ObtienePreguntasPromedios, Error: " + ex.Message, 3);
                    throw;
                }
                return lstPreguntas;
            }
        }

        
        /// <summary>
        /// Builds one entry per row of sp_obtiene_capturistas_promedio for the given date range.
        /// Capturista is taken as plain text, so a NULL becomes an empty name rather than an error.
        /// </summary>
        public List<CapturistasPromedio> ObtieneCapturistasPromedio (ParametrosReportes parametrosReportes) {
            List<CapturistasPromedio> lstCapturistasPromedio = new List<CapturistasPromedio> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_capturistas_promedio";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    
                    cmd.Parameters.AddWithValue ("@p_fecha_inicio", parametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_fecha_fin", parametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            lstCapturistasPromedio.Add(new CapturistasPromedio(){
                                Capturista = result["capturista"].ToString(),
                                Ventas = Int32.Parse(result["ventas"].ToString()),
                                Monitoreos = Int32.Parse(result["monitoreos"].ToString()),
                                Promedio = float.Parse(result["promedio"].ToString())
                            });
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CalificacionContext-ObtieneCapturistasPromedio, Error: " + ex.Message, 3);
                    throw;
                }
                // An empty list means the procedure returned no rows for the range, because every
                // failure is rethrown rather than returned.
                return lstCapturistasPromedio;
            }
        }
    }
}
