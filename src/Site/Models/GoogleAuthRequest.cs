namespace Site.Models
{
    /// <summary>Cuerpo del POST a api/auth/ValidaLoginGoogle.</summary>
    public class GoogleAuthRequest
    {
        public string IdToken { get; set; }
    }
}
