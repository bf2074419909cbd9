/*
 * Two sign-in request types extend ClientInfo. Each has a copy constructor that takes the device
 * fields from an existing client, after which the caller sets either the email and password or the
 * OAuth source.
 */
namespace GarroTra.Core.Model
{
    public class SignInInfo : ClientInfo
    {
        public SignInInfo(ClientInfo client)
        {
            this.device_name = client.device_name;
            this.device_type = client.device_type;
            this.unique_id = client.unique_id;
            this.client_ip = client.client_ip;
            this.client_port = client.client_port;
        }
        public string email { get; set; }
        public string password { get; set; }
        public SignInInfo() : base() { }
    }

    public class OAuthInfo : ClientInfo
    {
        public OAuthInfo() : base() { }
        /// <summary>
        /// This constructor copies only the name, type and id, so client_ip and client_port are not
        /// taken from the client.
        /// </summary>
        public OAuthInfo(ClientInfo client)
        {
            this.device_name = client.device_name;
            this.device_type = client.device_type;
            this.unique_id = client.unique_id;
        }
        public OAuthTypes source { get; set; }
    }
}
