namespace TabWeaver
{
    /// <summary>
    /// The signed-in Tableau Cloud session shared by every page: the REST session token sent as
    /// X-Tableau-Auth and the LUID of the signed-in site. Both are null when no session is open.
    /// </summary>
    public static class AuthContext
    {
        public static string AuthToken { get; set; }
        public static string SiteId { get; set; }
    }
}
