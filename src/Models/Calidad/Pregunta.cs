namespace Api.Models.Calidad
{
    public class Pregunta
    {
        public int IdCaptura { get; set; }
        public int IdPreguntas { get; set; }
        public bool Respuesta { get; set; }
    }
}
