/*
 * Event data for a data reply from an inner reached by IP, holding its address, command byte and
 * packet as passed in.
 */
namespace Brimeno.Inner.EventosIP
{
    public class DataIP : EventoIP
    {
        private byte comando;

        public byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        public DataIP(string ip, byte comando, byte[] pacote)
        {
            IP = ip;
            Comando = comando;
            Pacote = pacote;
        }
    }
}
