using System.Net.Mail;

namespace Negocio
{
    /// <summary>Envía correos con el servidor y el remitente de system.net/mailSettings del Web.config.</summary>
    public class MailSent
    {
        private readonly MailMessage email = new MailMessage();
        private readonly SmtpClient server = new SmtpClient();

        public void MailBodyIsHtml(bool esHtml) => email.IsBodyHtml = esHtml;

        public void armarCorreo(string destino, string asunto, string cuerpo)
        {
            email.To.Add(destino);
            email.Subject = asunto;
            email.Body = cuerpo;
        }

        public void enviarEmail() => server.Send(email);
    }
}
