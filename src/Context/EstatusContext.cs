using System;
using System.Collections.Generic;
using Api.Models.Estatus;
using Api.Models.Log;
using MySql.Data.MySqlClient;

namespace Api.Context {
    /// <summary>
    /// Each call opens its own connection from ConnectionString and disposes it at the end of its
    /// using block; every catch logs with level 3 and passes the error on to the caller.
    /// </summary>
    public class EstatusContext {
        public string ConnectionString { get; set; }

        public Log log = new Log ();

        public EstatusContext (string connectionString) {
            ConnectionString = connectionString;
        }

        private MySqlConnection GetConnection () {
            return new MySqlConnection (ConnectionString);
        }

        public List<Estatus> ObtieneEstatus () {
            List<Estatus> lstEstatus = new List<Estatus> ();
            using (var conn = GetConnection ()) {
                MySqlCommand cmd = new MySqlCommand ();
                try {
                    conn.Open ();
                    cmd.Connection = conn;
                    cmd.CommandText = "sp_obtiene_estatus";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    using (MySqlDataReader result = cmd.ExecuteReader ()) {
                        while (result.Read ()) {
                            lstEstatus.Add (new Estatus (){
                                IdEstatus = Int32.Parse(result["id_estatus"].ToString ()),
                                Descripcion = result["descripcion"].ToString ()
                            });
                        }
                    }
                } catch (Exception ex) {
                    log.RegistraLog ("EstatusContext-ObtieneEstatus, Error: " + ex.Message, 3);
                    throw;
                }
                return lstEstatus;
            }
        }
    }
}
