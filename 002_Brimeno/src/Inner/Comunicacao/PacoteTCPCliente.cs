/*
 * Pairs a TCP client with a 4000-byte receive buffer. The setter replaces null with a new
 * 4000-byte buffer, so the field stays non-null. The getter's fallback is a new array that is not
 * kept.
 */
using System.Net.Sockets;

namespace Brimeno.Inner.Comunicacao
{
    public class PacoteTCPCliente
    {
        private byte[] pacotes;

        public TcpClient socketCliente { get; set; }

        public PacoteTCPCliente()
        {
            this.pacotes = new byte[4000];
        }
        public byte[] Pacotes
        {
            get
            {
                if (this.pacotes != null)
                {
                    return this.pacotes;
                }
                else
                {
                    return new byte[4000];
                }
            }
            set
            {
                if (value != null)
                {
                    this.pacotes = value;
                }
                else
                {
                    this.pacotes = new byte[4000];
                }
            }
        }
    }
}
