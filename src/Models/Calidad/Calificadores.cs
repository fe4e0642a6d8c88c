namespace Api.Models.Calidad
{
    public class Calificadores
    {
        public int IdUsuario { get; set; }
        public string Nombre { get; set; }
    }
}
