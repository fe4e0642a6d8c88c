using System;
using System.Collections.Generic;
using Api.Models.Captura;
using Api.Models.Log;
using MySql.Data.MySqlClient;

namespace Api.Context {
    /// <summary>
    /// Each call opens its own connection from ConnectionString and disposes it at the end of its
    /// using block; every catch logs with level 3 and passes the error on to the caller.
    /// </summary>
    public class CapturaContext {
        public string ConnectionString { get; set; }

        public Log log = new Log ();

        public CapturaContext (string connectionString) {
            ConnectionString = connectionString;
        }

        private MySqlConnection GetConnection () {
            return new MySqlConnection (ConnectionString);
        }

        /// <summary>
        /// The procedures give a capture not yet rated 0 and '' in its rating fields.
        /// </summary>
        private Captura LeeCaptura (MySqlDataReader result) {
            return new Captura (){
                IdCaptura = Int32.Parse(result["id_captura"].ToString ()),
                IdUsuario = Int32.Parse(result["id_usuario"].ToString ()),
                FechaCaptura = result["fecha_captura"].ToString (),
                IdEstatus = Int32.Parse(result["id_estatus"].ToString ()),
                Rol = result["rol"].ToString (),
                Calificador = Int32.Parse(result["calificador"].ToString ()),
                FechaCalificacion = result["fecha_calificacion"].ToString (),
                Calificacion = Int32.Parse(result["calificacion"].ToString ()),
                Observacion = result["observacion"].ToString ()
            };
        }

        public void InsertaCapturas (List<Captura> capturas) {
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.Transaction = conn.BeginTransaction ();
                    cmd.CommandText = "sp_inserta_captura";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    foreach (Captura captura in capturas) {
                        cmd.Parameters.Clear ();

                        cmd.Parameters.AddWithValue ("@p_id_usuario", captura.IdUsuario);
                        cmd.Parameters["@p_id_usuario"].Direction = System.Data.ParameterDirection.Input;

                        cmd.Parameters.AddWithValue ("@p_fecha_captura", captura.FechaCaptura);
                        cmd.Parameters["@p_fecha_captura"].Direction = System.Data.ParameterDirection.Input;

                        cmd.Parameters.AddWithValue ("@p_id_estatus", captura.IdEstatus);
                        cmd.Parameters["@p_id_estatus"].Direction = System.Data.ParameterDirection.Input;

                        cmd.Parameters.AddWithValue ("@p_rol", captura.Rol);
                        cmd.Parameters["@p_rol"].Direction = System.Data.ParameterDirection.Input;

                        cmd.ExecuteNonQuery ();
                    }
                    // Nothing is kept unless every capture went in: closing the connection without
                    // this commit rolls the list back.
                    cmd.Transaction.Commit ();
                } catch (Exception ex) {
                    log.RegistraLog ("CapturaContext-InsertaCapturas, Error: " + ex.Message, 3);
                    throw;
                }
            }
        }

        public List<Captura> ObtieneCapturasCapturistas (BusquedaCaptura busquedaCaptura) {
            List<Captura> lstCapturas = new List<Captura> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_capturas_capturistas";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue ("@p_fecha_inicio", busquedaCaptura.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_fecha_fin", busquedaCaptura.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_id_usuario", busquedaCaptura.Capturista);
                    cmd.Parameters["@p_id_usuario"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            lstCapturas.Add (LeeCaptura (result));
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CapturaContext-ObtieneCapturasCapturistas, Error: " + ex.Message, 3);
                    throw;
                }
                return lstCapturas;
            }
        }

        public List<Captura> ObtieneCapturas (BusquedaCaptura busquedaCaptura) {
            List<Captura> lstCapturas = new List<Captura> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_capturas";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue ("@p_fecha_inicio", busquedaCaptura.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_fecha_fin", busquedaCaptura.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            lstCapturas.Add (LeeCaptura (result));
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("CapturaContext-ObtieneCapturas, Error: " + ex.Message, 3);
                    throw;
                }
                return lstCapturas;
            }
        }

        /// <summary>
        /// Changes the capture's agent, date and status; its rating and Rol stay as they are.
        /// </summary>
        public void ActualizaCaptura (Captura captura) {
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_actualiza_captura";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue ("@p_id_captura", captura.IdCaptura);
                    cmd.Parameters["@p_id_captura"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_id_usuario", captura.IdUsuario);
                    cmd.Parameters["@p_id_usuario"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_fecha_captura", captura.FechaCaptura);
                    cmd.Parameters["@p_fecha_captura"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_id_estatus", captura.IdEstatus);
                    cmd.Parameters["@p_id_estatus"].Direction = System.Data.ParameterDirection.Input;

                    cmd.ExecuteNonQuery ();

                } catch (Exception ex) {
                    log.RegistraLog ("CapturaContext-ActualizaCaptura, Error: " + ex.Message, 3);
                    throw;
                }
            }
        }

        public void ActualizaRolCaptura (Captura captura) {
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_actualiza_rol_captura";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue ("@p_id_captura", captura.IdCaptura);
                    cmd.Parameters["@p_id_captura"].Direction = System.Data.ParameterDirection.Input;

                    cmd.Parameters.AddWithValue ("@p_rol", captura.Rol);
                    cmd.Parameters["@p_rol"].Direction = System.Data.ParameterDirection.Input;

                    cmd.ExecuteNonQuery ();

                } catch (Exception ex) {
                    log.RegistraLog ("CapturaContext-ActualizaRolCaptura, Error: " + ex.Message, 3);
                    throw;
                }
            }
        }
    }
}
