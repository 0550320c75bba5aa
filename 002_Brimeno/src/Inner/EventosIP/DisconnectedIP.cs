/*
 * IP event object whose constructor only stores the given address.
 */
using Brimeno.Inner.Interface;

namespace Brimeno.Inner.EventosIP
{
    public class DisconnectedIP : EventoIP
    {
        public DisconnectedIP(string ip)
        {
            this.IP = ip;
        }
    }
}
