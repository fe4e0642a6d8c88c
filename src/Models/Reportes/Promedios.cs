namespace Api.Models.Reportes
{
    public class Promedios
    {
        public int Ventas { get; set; }
        public int Monitoreos { get; set; }
        public int Promedio { get; set; }
        public int MonitoreosAuditor { get; set; }
    }
}
