namespace Api.Models.Calidad
{
    public class CalificacionPeticion
    {
        public int IdCaptura { get; set; }
        public int Calificador { get; set; }
        public string FechaCalificacion { get; set; }
        public int Calificacion { get; set; }
        public string Observacion { get; set; }
    }
}
