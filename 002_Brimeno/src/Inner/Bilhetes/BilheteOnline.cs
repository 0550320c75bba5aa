/*
 * Handles a ticket packet received online. It drops the first five bytes to get the ticket data,
 * acknowledges the device, and passes the data to the serial or IP event dispatcher. Errors are
 * logged and reported as false.
 */
using System;
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.Bilhetes
{
    public class BilheteOnline : BilhetesAbstract
    {
        private const byte ACK = 0x06;

        private static BilheteOnline item;

        public static BilheteOnline getInstance()
        {
            if (item == null)
            {
                item = new BilheteOnline();
            }
            return item;
        }

        public override bool Verificar(byte[] pacote, InnerClient innerAtual)
        {
            try
            {
                // A packet of exactly 5 bytes gives an empty ticket. A shorter one makes the array
                // size negative, which throws and is caught below, so the method returns false.
                byte[] bilhete = new byte[pacote.Length - 5];
                Array.Copy(pacote, 5, bilhete, 0, pacote.Length - 5);

                bool enviaAck = false;
                enviaAck = DispararEvento(pacote, innerAtual, bilhete, enviaAck);

                return true;
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                return false;
            }
        }

        private bool DispararEvento(byte[] pacote, InnerClient innerAtual, byte[] bilhete, bool enviaAck)
        {
            if (innerAtual.ComunicacaoIp)
            {
                // The ACK repeats byte 3 of the packet and is sent before the event is raised, so
                // the device gets its answer whatever the handler does.
                innerAtual.SendResponse(innerAtual.Ip, pacote[3], ACK);
                // enviaAck goes by reference so the handler can change it, and DispararEvento
                // returns the value the handler left.
                Equipamento.getInstanceInnerInterfaceIP().RaiseTicket(innerAtual.Ip, bilhete, ref enviaAck);
            }
            else
            {
                innerAtual.SendResponse(innerAtual.NumeroInner, pacote[3], ACK);
                Equipamento.getInstanceInnerInterface().RaiseTicket(Convert.ToInt32(innerAtual.NumeroInner), bilhete, ref enviaAck);
            }

            return enviaAck;
        }
    }
}
