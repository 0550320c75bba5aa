/*
 * Event carrying the inner number, a command byte and the received packet, which is stored in the
 * Pacote member that Evento supplies.
 */
using System;

namespace Brimeno.Inner.Interface
{
    public class Data : Evento
    {
        private Byte comando;

        public Byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        public Data(int numeroInner, Byte comando, Byte[] pacote)
        {
            this.NumeroInner = numeroInner;
            this.Comando = comando;
            this.Pacote = pacote;
        }
    }
}
