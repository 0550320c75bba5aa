/*
 * Event that carries the inner number and the command byte being acknowledged.
 */
using System;

namespace Brimeno.Inner.Interface
{
    public class Ack : Evento
    {

        private Byte comando;

        public Byte Comando
        {
            get { return comando; }
            set { comando = value; }
        }



        public Ack(int numeroInner, Byte comando)
        {
            this.NumeroInner = numeroInner;
            this.comando = comando;
        }
    }
}
