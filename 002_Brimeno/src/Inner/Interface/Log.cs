/*
 * A log message event names its source either by inner number or by IP, depending on the
 * constructor, and carries the packet.
 */
namespace Brimeno.Inner.Interface
{
    public class Log : Evento
    {
        private string conteudo;

        public string Conteudo
        {
            get { return conteudo; }
            set { conteudo = value; }
        }

        private string ip;
        public string IP
        {
            get { return ip; }
            set { ip = value; }
        }

        #region Construtores

        public Log(string log, int numeroInner, byte[] pacote)
        {
            conteudo = log;
            NumeroInner = numeroInner;
            Pacote = pacote;
        }

        /// <summary>
        /// This constructor does not set NumeroInner, and IP stays null when the other constructor
        /// is used.
        /// </summary>
        public Log(string log, string ip, byte[] pacote)
        {
            conteudo = log;
            IP = ip;
            Pacote = pacote;
        }

        #endregion
    }
}
