namespace Api.Models.Respuesta
{
    /// <summary>
    /// The body of every failed answer: an error flag and the message of the exception.
    /// </summary>
    public class ResRespuestaError<T, U>
    {
        public T Error { get; set; }
        public U Mensaje { get; set; }

        public ResRespuestaError(T error, U mensaje)
        {
            Error = error;
            Mensaje = mensaje;
        }
    }
}
