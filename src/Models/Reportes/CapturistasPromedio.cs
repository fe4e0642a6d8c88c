namespace Api.Models.Reportes
{
    public class CapturistasPromedio
    {
        public string Capturista { get; set; }
        public int Ventas { get; set; }
        public int Monitoreos { get; set; }
        public float Promedio { get; set; }
    }
}
