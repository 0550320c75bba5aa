/*
 * Event arguments for IP-level traffic. The base carries the source IP and a packet. TicketIP adds
 * whether an acknowledgment was sent, NackIP carries a command byte, and ConectedIP wraps the
 * connected socket.
 */
using System;
using System.Net.Sockets;

namespace Brimeno.Inner.EventosIP
{
    public class EventoIP : EventArgs
    {
        private string ip;
        private byte[] pacote;

        public string IP
        {
            get { return ip; }
            set { ip = value; }
        }

        public byte[] Pacote
        {
            get { return pacote; }
            set { pacote = value; }
        }

    }

    public class TicketIP : EventoIP
    {

        private bool respondeuAck;

        public bool RespondeuAck
        {
            get { return respondeuAck; }
            set { respondeuAck = value; }
        }


        public TicketIP(string ip, byte[] pacote, bool respondeuAck)
        {
            this.IP = ip;
            this.Pacote = pacote;
            this.RespondeuAck = respondeuAck;
        }
    }


    public class NackIP : EventoIP
    {

        private byte comando;

        public byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }



        /// <summary>
        /// Sets only IP and the command, so Pacote stays null.
        /// </summary>
        public NackIP(string ip, Byte comando)
        {
            this.IP = ip;
            this.comando = comando;
        }

    }

    public class ConectedIP : EventoIP
    {
        private Socket cliente;

        /// <summary>
        /// Getter only: the socket is fixed by the constructor.
        /// </summary>
        public Socket Cliente
        {
            get { return cliente; }
        }

        public ConectedIP(string ip, Socket cliente)
        {
            this.IP = ip;
            this.cliente = cliente;
        }

    }
}
