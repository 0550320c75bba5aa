/*
 * Holds the terminal number and command byte of an acknowledgement as plain properties over
 * private fields, with no validation; the command property is named comando.
 */
using System;

namespace Brimeno.Inner.TiposResposta
{
    public class EventoAck
    {
        private int numeroInner;
        private Byte valorComando;

        public int NumeroInner
        {
            get
            {
                return numeroInner;
            }
            set
            {
                numeroInner = value;
            }
        }

        public Byte comando
        {
            get
            {
                return valorComando;
            }
            set
            {
                valorComando = value;
            }
        }
    }
}
