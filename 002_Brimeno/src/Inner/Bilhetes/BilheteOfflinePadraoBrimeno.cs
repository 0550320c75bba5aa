/*
 * Handles a standard offline ticket packet for one Inner. Verificar copies 24 bytes from offset 5
 * into the ticket. It raises RaiseTicket on the IP or the numbered interface, as
 * InnerClient.ComunicacaoIp selects. It sends acknowledgement 0x06, echoing pacote[3], only when
 * the handler sets confirmarRecebimento. Any exception is logged through Utils.GravarErros and
 * reported as false, such as Array.Copy throwing on a packet shorter than 29 bytes.
 */
using System;

using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.Bilhetes
{
    public class BilheteOfflinePadraoBrimeno : BilhetesAbstract
    {
        static BilheteOfflinePadraoBrimeno item;

        public static BilheteOfflinePadraoBrimeno getInstance()
        {
            if (item == null)
            {
                item = new BilheteOfflinePadraoBrimeno();
            }
            return item;
        }

        public override bool Verificar(byte[] pacote, InnerClient innerAtual)
        {
            try
            {
                byte[] bilhete = new byte[24];
                Array.Copy(pacote, 5, bilhete, 0, 24);

                VerificarConformeComunicacao(pacote, innerAtual, bilhete);

                // True means the packet was handed on, not that the application confirmed it.
                return true;
            }
            catch (Exception e)
            {
                Utils.GravarErros(e);
                return false;
            }
        }

        private void VerificarConformeComunicacao(byte[] pacote, InnerClient innerAtual, byte[] bilhete)
        {
            if (innerAtual.ComunicacaoIp)
            {
                VerificarComunicacaoIp(pacote, innerAtual, bilhete);
            }
            else
            {
                VerificarComunicacaoNumero(pacote, innerAtual, bilhete);
            }
        }

        private void VerificarComunicacaoNumero(byte[] pacote, InnerClient innerAtual, byte[] bilhete)
        {
            Boolean confirmarRecebimento = false;

            Equipamento.getInstanceInnerInterface().RaiseTicket(Convert.ToInt32(innerAtual.NumeroInner), bilhete, ref confirmarRecebimento);

            //Despreza o pacote caso a aplicação não confirme o recebimento do evento
            if (confirmarRecebimento==true)
            {
                innerAtual.SendResponse(innerAtual.NumeroInner, pacote[3], 0x06);
            }
        }
        
        /// <summary>
        /// IP Inners are addressed by Ip for both the event and the acknowledgement, while numbered
        /// Inners use NumeroInner.
        /// </summary>
        private void VerificarComunicacaoIp(byte[] pacote, InnerClient innerAtual, byte[] bilhete)
        {
            Boolean confirmarRecebimento = false;

            Equipamento.getInstanceInnerInterfaceIP().RaiseTicket(innerAtual.Ip, bilhete, ref confirmarRecebimento);

            if (confirmarRecebimento == true)
            {
                innerAtual.SendResponse(innerAtual.Ip, pacote[3], 0x06);
            }
        
        }

    }
}
