/*
 * Event carrying a device number, a command byte and that command's raw data bytes.
 */
using System;

namespace Brimeno.ComunicacaoBio.Comunicacao
{
    public class EventoData : EventoBio
    {
        public Byte Comando { get; set; }
        public Byte[] Dados { get; set; }

        public EventoData(int  numero, Byte comando, Byte[] dados)
        {
            this.NumeroInner = numero;
            this.Comando = comando;
            this.Dados = dados;
        }
    }
}
