/*
 * Exposes a POST endpoint under api/auth that checks a Google ID token and returns 200 with
 * success true, or 400 when the token is missing or fails validation. A GET on the same route
 * returns 401.
 */
using System.Web.Http;
using System.Web.SessionState;

/// <summary>
/// http://localhost:52379/api/auth/ValidaLoginGoogle
/// </summary>
[RoutePrefix("api/auth")]
public class AuthController : ApiController, IRequiresSessionState
{
    [HttpPost]
    [Route("ValidaLoginGoogle")]
    public IHttpActionResult ValidaLoginGoogle(Site.Models.GoogleAuthRequest request)
    {
        if (request == null || string.IsNullOrEmpty(request.IdToken))
        {
            return BadRequest("Token inválido");
        }
        try
        {
            // Wait blocks until validation finishes, and any validation exception, wrapped by Wait
            // in an AggregateException, falls into the catch below.
            Google.Apis.Auth.GoogleJsonWebSignature.ValidateAsync(request.IdToken).Wait();
        }
        catch
        {
            return BadRequest("Token inválido");
        }

        return Ok(new { success = true});
    }

    [HttpGet]
    [Route("ValidaLoginGoogle")]
    public IHttpActionResult Error()
    {
        return Unauthorized();
    }

}
