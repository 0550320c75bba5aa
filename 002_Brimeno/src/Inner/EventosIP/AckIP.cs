/*
 * Event data for an acknowledgement from an inner reached by IP; the address goes to the inherited
 * IP and the command byte is kept as given.
 */
namespace Brimeno.Inner.EventosIP
{
    public class AckIP : EventoIP
    {
        private byte comando;

        public byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        #region Construtores

        public AckIP(string ip, byte comando)
        {
            IP = ip;
            this.comando = comando;
        }

        #endregion

        #region Métodos

        #endregion
    }
}
