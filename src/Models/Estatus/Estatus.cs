namespace Api.Models.Estatus
{
    public class Estatus
    {
        public int IdEstatus { get; set; }
        public string Descripcion { get; set; }
    }
}
