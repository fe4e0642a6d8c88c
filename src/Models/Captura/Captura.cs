namespace Api.Models.Captura
{
    public class Captura
    {
        public int IdCaptura { get; set; }
        public int IdUsuario { get; set; }
        public string FechaCaptura { get; set; }
        public int IdEstatus { get; set; }
        public string Rol { get; set; }
        public int Calificador { get; set; }
        public string FechaCalificacion { get; set; }
        public int Calificacion { get; set; }
        public string Observacion { get; set; }
    }
}
