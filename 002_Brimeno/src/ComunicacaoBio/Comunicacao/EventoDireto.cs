/*
 * Event pairing a device number and a command byte with a text result.
 */
using System;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoDireto : EventoBio
    {
        public Byte Comando { get; set; }
        public String Retorno { get; set; }

        public EventoDireto(int numeroInner, Byte comando, String retorno)
        {
           this.Comando = comando;
           this.NumeroInner = numeroInner;
           this.Retorno = retorno;
                    
        }
    }
}
