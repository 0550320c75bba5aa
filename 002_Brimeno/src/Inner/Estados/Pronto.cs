/*
 * Ready state of a device client, which checks incoming packets for tickets and dispatches
 * replies. VerificaBilhete accepts only packets whose byte 3 is 0xE6 and passes them to a ticket
 * handler chosen from bytes 5 and 6. ProcessarPacote either strips a data packet to its payload,
 * raises it as an event and acknowledges it, or lets the response type handle the packet itself.
 * Serial and IP clients differ only in which event interface and address are used.
 */
using System;
using Brimeno.Inner.Bilhetes;
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.Interface;
using Brimeno.Inner.TiposResposta;

namespace Brimeno.Inner.Estados
{
    public class Pronto : EstadoClienteAbstract 
    {
        private static Pronto pronto;

        /// <summary>
        /// Lazily created single instance, shared by all clients.
        /// </summary>
        public static Pronto getInstance()
        {
            if (pronto == null)
            {
                pronto = new Pronto();
            }
            return pronto;
        }

        public override bool VerificaBilhete(byte[] pacote, InnerClient innerCliente)
        {
            try
            {
                if (pacote[3] == 0xE6)
                {
                    // The number is the decimal text of byte 5 followed by that of byte 6, passed
                    // through Utils.Sonumeros and Utils.RetornaNumero; bytes of 1 and 2 give "12".
                    int numeroBilhete = Utils.RetornaNumero(Utils.Sonumeros(pacote[5].ToString()) + Utils.Sonumeros(pacote[6].ToString()));
                    // An unknown type throws KeyNotFoundException; it is logged below and gives
                    // false. A biometric reply (first byte 13, online mode) goes as an online ticket.
                    BilhetesAbstract bilhete = pacote[5] == 13 ? BilheteOnline.getInstance() : Utils.DicionarioTipoBilhete()[numeroBilhete];
                    return bilhete.Verificar(pacote, innerCliente);
                }
                return false;
            }
            catch (Exception erro)
            {
                Utils.GravarErros(erro);
                return false;
            }
        }

        public override bool ProcessarPacote(byte[] pacote, ref InnerClient innerAtual, TipoRespostaAbstract tipoResposta)
        {
            // An exact type comparison, so a subclass of TipoDados goes to the other branch.
            if (tipoResposta.GetType() == typeof(TipoDados))
            {
                // The payload is everything after the first five bytes, so a 12-byte packet gives
                // 7 bytes; the packet must hold at least 5 bytes.
                byte[] bytResp = new byte[(pacote.Length - 5)];
                Array.Copy(pacote, 5, bytResp, 0, bytResp.Length);
                return FinalizarProcesso(pacote, innerAtual, bytResp);
            }
            else
            {
                tipoResposta.Processar(pacote, ref innerAtual);
                return false;
            }
        }

        private bool FinalizarProcesso(byte[] pacote, InnerClient innerAtual, byte[] bytResp)
        {
            if (innerAtual.ComunicacaoIp)
            {
                return GerarEventoComunicacaoIP(pacote, innerAtual, bytResp);
            }
            else
            {
                return GerarEventoComunicacao(pacote, innerAtual, bytResp);
            } 
        }

        private bool GerarEventoComunicacao(byte[] pacote, InnerClient innerAtual, byte[] bytResp)
        {
            Equipamento.getInstanceInnerInterface().RaiseData(innerAtual.NumeroInner, pacote[3], bytResp);
            // Answers the same command byte with 6 and returns what SendResponse returns.
            return innerAtual.SendResponse(innerAtual.NumeroInner, pacote[3], (byte)6);
        }

        private bool GerarEventoComunicacaoIP(byte[] pacote, InnerClient innerAtual, byte[] bytResp)
        {
            Equipamento.getInstanceInnerInterfaceIP().RaiseData(innerAtual.Ip, pacote[3], bytResp);
            return innerAtual.SendResponse(innerAtual.Ip, pacote[3], (byte)6);
        }
    }
}
