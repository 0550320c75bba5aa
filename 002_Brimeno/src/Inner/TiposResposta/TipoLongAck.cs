/*
 * Handles a long ACK from an inner. It keeps the first seven received bytes as the reply. When
 * frames are waiting in the inner's output buffer, it logs the first one with "E", switches the
 * inner's table entry to Transmissao, sends that frame on its socket and removes it from the
 * buffer. The entry is looked up by IP or by inner number, depending on ComunicacaoIp.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.Estados;

namespace Brimeno.Inner.TiposResposta
{
    public class TipoLongAck : TipoRespostaAbstract
    {
        static TipoLongAck longNack;

        public static TipoLongAck getInstance()
        {
            if (longNack == null)
            {
                longNack = new TipoLongAck();
            }

            return longNack;
        }

        /// <summary>
        /// Copies bytes 0-6 into a new array. A pacote shorter than seven bytes makes Array.Copy
        /// throw ArgumentException.
        /// </summary>
        public override Byte[] TratarPacoteRecebido(ref Byte[] pacote, InnerClient innerCliente)
        {
            int tamanho = 7;
            Byte[] novo = new Byte[tamanho];
            int tamanhoPacoteRetirado = pacote.Length - tamanho;

            Array.Copy(pacote, 0, novo, 0, tamanho);

            return novo;
        }

        /// <summary>
        /// Sends at most one queued frame per call and returns false in every case.
        /// </summary>
        public override Boolean Processar(Byte[] pacote, ref InnerClient innerAtual)
        {
            if (innerAtual.PacoteDados.BufferSaida.Count() > 0)
            {
                if (innerAtual.ComunicacaoIp)
                    ProcessarComunicacaoIP(innerAtual);
                else
                    ProcessarComunicacao(innerAtual);
            }
            return false;
        }

        private void ProcessarComunicacao(InnerClient innerAtual)
        {
            innerAtual.NotificarObserver(innerAtual.PacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
            // The entry's state changes to Transmissao before the bytes are sent.
            Equipamento.getInstanceInners()[innerAtual.NumeroInner].Estado = Transmissao.getInstance();
            Equipamento.getInstanceInners()[innerAtual.NumeroInner].Cliente.Client.Send(innerAtual.PacoteDados.BufferSaida.Item(0));

            if (innerAtual.PacoteDados.BufferSaida.Count() > 0)
                innerAtual.PacoteDados.BufferSaida.Remover(0);
        }

        private void ProcessarComunicacaoIP(InnerClient innerAtual)
        {
            innerAtual.NotificarObserver(innerAtual.PacoteDados.BufferSaida.Item(0), "E", DateTime.Now);
            Equipamento.getInstanceInnersIP()[innerAtual.Ip].Estado = Transmissao.getInstance();
            Equipamento.getInstanceInnersIP()[innerAtual.Ip].Cliente.Client.Send(innerAtual.PacoteDados.BufferSaida.Item(0));
            // Removing index 0 moves the next queued frame to the front for the following call.
            innerAtual.PacoteDados.BufferSaida.Remover(0);
        }
    }
}
