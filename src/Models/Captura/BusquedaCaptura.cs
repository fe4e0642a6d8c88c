namespace Api.Models.Captura
{
    public class BusquedaCaptura
    {
        public string FechaInicio { get; set; }
        public string FechaFin { get; set; }
        public int Capturista { get; set; }
    }
}
