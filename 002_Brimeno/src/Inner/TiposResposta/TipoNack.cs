/*
 * Singleton handler for a NACK reply. TratarPacoteRecebido takes the first five bytes of the
 * received data as the NACK frame and throws if fewer arrive. Processar raises Nack with byte 3 on
 * the IP or the numbered interface, then empties the output buffer, and always returns true.
 */
using System;

using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.TiposResposta
{
    public class TipoNack : TipoRespostaAbstract
    {
        static TipoNack nack;

        public static TipoNack getInstance()
        {
            if (nack == null)
            {
                nack = new TipoNack();
            }
            return nack;
        }

        public override byte[] TratarPacoteRecebido(ref byte[] pacote, InnerClient innerCliente)
        {
            int tamNack = 5;
            byte[] buffer = new byte[tamNack];
            int posicaoFinal = pacote.Length - tamNack;

            Array.Copy(pacote, 0, buffer, 0, tamNack);
            return buffer;
        }

        public override Boolean Processar(byte[] pacote, ref InnerClient innerAtual)
        {
            DispararEvento(pacote, innerAtual);
            innerAtual.PacoteDados.BufferSaida.Limpar();
            return true;
        }

        private void DispararEvento(byte[] pacote, InnerClient innerAtual)
        {
            // IP Inners are reported by Ip, and the others by NumeroInner converted to int.
            if (innerAtual.ComunicacaoIp)
            {
                Equipamento.getInstanceInnerInterfaceIP().RaiseNack(innerAtual.Ip, pacote[3]);
            }
            else
            {
                Equipamento.getInstanceInnerInterface().RaiseNack(Convert.ToInt32(innerAtual.NumeroInner), pacote[3]);
            }
        }
    }
}
