namespace ValneTia.Networking
{
    /// <summary>
    /// Address and port of a host. The address stays text and is parsed by the socket when it
    /// connects, so "a.b.c.d" is not checked here.
    /// </summary>
    public class IPEndPoint
    {
        public IPEndPoint(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; private set; }
        public int Port { get; private set; }
    }
}
