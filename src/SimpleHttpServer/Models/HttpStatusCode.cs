namespace SimpleHttpServer.Models
{
    /// <summary>
    /// The status codes the handlers answer with. ToString() of a member is used as the reason
    /// phrase.
    /// </summary>
    public enum HttpStatusCode : int
    {
        OK = 200,
        BadRequest = 400,
        NotFound = 404,
        MethodNotAllowed = 405,
        InternalServerError = 500,
    }
}
