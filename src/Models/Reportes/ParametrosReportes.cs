namespace Api.Models.Reportes
{
    public class ParametrosReportes
    {
        public string FechaInicio { get; set; }
        public string FechaFin { get; set; }
        public int Capturista { get; set; }
    }
}
