namespace Api.Models.Respuesta
{
    /// <summary>
    /// The body of every successful answer: the value the action gives back.
    /// </summary>
    public class ResRespuesta<T>
    {
        public T Respuesta { get; set; }

        public ResRespuesta(T respuesta)
        {
            Respuesta = respuesta;
        }
    }
}
