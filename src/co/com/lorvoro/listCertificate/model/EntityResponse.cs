namespace co.com.lorvoro.listCertificate.model
{
    public abstract class EntityResponse
    {
        private bool _IsSuccess;

        /// <summary>
        /// Atributo que contiene el estado de la peticion
        /// </summary>
        public bool IsSuccess { get => _IsSuccess; set => _IsSuccess = value; }

        /// <summary>
        /// Metodo que devuelve un getListCertificates
        /// </summary>
        public Entity Entity
        {
            get
            {
                // Throws InvalidCastException when the instance is an ErrorResponse. Check
                // IsSuccess first.
                return (Entity)this;

            }
        }
        public ErrorResponse ErrorResponse
        {
            get
            {
                // Throws InvalidCastException when the instance is an Entity.
                return (ErrorResponse)this;

            }
        }
    }
}
