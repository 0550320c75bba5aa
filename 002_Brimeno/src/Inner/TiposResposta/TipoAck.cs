/*
 * Handles an acknowledgement packet from a terminal. It raises an ack event carrying byte 3 of the
 * packet, addressed by IP or by terminal number depending on the client's mode, then clears that
 * client's output buffer.
 */
using System;
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.TiposResposta
{
    public class TipoAck : TipoRespostaAbstract
    {
        private static TipoAck ack;

        public static TipoAck getInstance()
        {
            if (ack == null)
            {
                ack = new TipoAck();
            }

            return ack;
        }        

        public override Boolean Processar(byte[] pacote, ref InnerClient innerAtual)
        {
            DispararEvento(pacote, innerAtual);

            // The buffer is cleared after the event is raised, and Processar always reports
            // success.
            innerAtual.PacoteDados.BufferSaida.Limpar();

            return true;
        }

        private void DispararEvento(byte[] pacote, InnerClient innerAtual)
        {
            if (innerAtual.ComunicacaoIp)
            {
                Equipamento.getInstanceInnerInterfaceIP().RaiseAck(innerAtual.Ip, pacote[3]);
            }
            else
            {
                Equipamento.getInstanceInnerInterface().RaiseAck(Convert.ToInt32(innerAtual.NumeroInner), pacote[3]);
            }
        }

        public override Byte[] TratarPacoteRecebido(ref byte[] pacote, InnerClient innerCliente)
        {
            // Only the first 5 bytes are kept. A packet shorter than that makes Array.Copy throw,
            // and the ref array itself is left unchanged.
            int sizePacote = 5;
            byte[] novoPacote = new byte[sizePacote];

            int sizeData = pacote.Length - sizePacote;

            Array.Copy(pacote, 0, novoPacote, 0, sizePacote);

            return novoPacote;
        }
    }
}
