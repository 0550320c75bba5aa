/*
 * Event data for a timeout from an inner reached by IP, holding its address and the given command
 * byte.
 */
namespace Brimeno.Inner.EventosIP
{
    public class TimeoutInnerIP : EventoIP
    {
        private byte comando;

        public byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        public TimeoutInnerIP(string ip, byte comando)
        {
            IP = ip;
            Comando = comando;
        }
    }
}
