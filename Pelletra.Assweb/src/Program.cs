/*
 * Entry point that builds a Server and blocks in its Start loop.
 */
using Pelletra.Assweb.Service;

namespace Pelletra.Assweb
{
    class Program
    {
        static void Main(string[] args)
        {
            Server server = new Server();
            server.Start();
        }
    }
}
