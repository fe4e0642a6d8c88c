namespace Api.Models.Reportes
{
    public class PreguntaPromedio
    {
        public int IdPreguntas { get; set; }
        public float Promedio { get; set; }
    }
}
