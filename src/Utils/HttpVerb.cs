/*
 * Lists the HTTP methods GET, POST, PUT and DELETE.
 */
namespace ValvoZa.DW.Utils {
    public enum HttpVerb {
        GET,
        POST,
        PUT,
        DELETE,
    }
}
