/*
 * Response type that trims a received data packet to the length declared in its header. The packet
 * is trimmed only when the equipment number matches or the client talks over IP. Processar accepts
 * every packet.
 */
using System;
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.TiposResposta
{
    public class TipoDados: TipoRespostaAbstract
    {
        #region Singleton
        private static TipoDados dados;
        public static TipoDados getInstance()
        {
            if (dados == null)
            {
                dados = new TipoDados();
            }

            return dados;
        }
        #endregion

        public override byte[] TratarPacoteRecebido(ref byte[] pacote, InnerClient innerCliente)
        {
            byte[] retorno = new byte[0];
            // valida se o numero do inner é valido ou se a comunicação é por IP
            if(ValidarNumeroInner(pacote, innerCliente)||innerCliente.ComunicacaoIp)
            {
                // The length is big-endian in bytes 0 and 1. For example, 0x01,0x05 gives 261.
                int tam = pacote[1]+(pacote[0]*256);
                // A declared length longer than the packet yields the empty array.
                if (tam <= pacote.Length)
                {
                    Array.Resize(ref retorno, tam);
                    Array.Copy(pacote, 0, retorno, 0, tam);
                }
            }
            return retorno;
        }

        private bool ValidarNumeroInner(byte[] pacote, InnerClient innerCliente)
        {
            if (innerCliente.NumeroInner != -1)
            {
                // Byte 2 must equal NumeroInner-1 or (NumeroInner%100)-1. For 105 that is 104 or
                // 4. A NumeroInner of -1 skips the check.
                if (!((pacote[2] == ((innerCliente.NumeroInner % 100) - 1))
                    ||
                    (pacote[2] == (innerCliente.NumeroInner - 1))))
                    return false;
            }
            return true;
        }

        public override bool Processar(byte[] pacote, ref InnerClient innerAtual)
        {
            return true;
        }
    }
}
