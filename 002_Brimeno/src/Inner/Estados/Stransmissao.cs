/*
 * Implements the reply-handling states a terminal passes through while a command is in flight.
 * Each state is a lazily created shared instance that gets each incoming packet together with the
 * terminal's InnerClient and a reply-type object. Transmissao hands a matching reply to the reply
 * type and, once that reports completion, returns the terminal to Pronto. Recepcao reassembles
 * data replies chunk by chunk into the terminal's BytesResposta buffer and acknowledges each
 * chunk. It raises the finished buffer through the serial or IP interface before going back to
 * Pronto. Both states identify a packet by its byte at index 3, compared with ComandoEsperado or
 * with 0xe6.
 */
using System;
using System.Collections.Generic;
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.TiposResposta;

namespace Brimeno.Inner.Estados
{
    public abstract class EstadoClienteAbstract
    {
        protected EstadoClienteAbstract()
        {
        }

        /// <summary>
        /// Implementations return true when this state consumed the packet; the InnerClient goes by
        /// ref so Processar can work on the caller's reference.
        /// </summary>
        public abstract bool ProcessarPacote(byte[] pacote, ref InnerClient innerCliente, TipoRespostaAbstract tipoResposta);
        public abstract bool VerificaBilhete(byte[] pacote, InnerClient innerCliente);

        /// <summary>
        /// Puts the terminal back in Pronto. It is looked up by IP address when it talks over IP
        /// and by terminal number otherwise, because the two kinds are kept in separate registries.
        /// </summary>
        protected static void VoltarAoPronto(InnerClient innerAtual)
        {
            if (innerAtual.ComunicacaoIp)
            {
                Equipamento.getInstanceInnersIP()[innerAtual.Ip].Estado = Pronto.getInstance();
            }
            else
            {
                Equipamento.getInstanceInners()[innerAtual.NumeroInner].Estado = Pronto.getInstance();
            }
        }
    }

    public class Transmissao : EstadoClienteAbstract
    {
        private static Transmissao transmitindodados;

        /// <summary>
        /// Created on first request and shared afterwards; the state holds no per-terminal fields,
        /// so one instance serves every terminal.
        /// </summary>
        public static Transmissao getInstance()
        {
            if (transmitindodados == null)
            {
                transmitindodados = new Transmissao();
            }
            return transmitindodados;
        }

        /// <summary>
        /// A packet counts as a ticket when its byte at index 3 is 0xe6; a packet shorter than four
        /// bytes throws inside the try, is logged and yields false.
        /// </summary>
        public override bool VerificaBilhete(byte[] pacote, InnerClient innerCliente)
        {
            try
            {
                if (pacote[3] == (byte)0xe6)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
                return false;
            }
        }

        public override bool ProcessarPacote(byte[] pacote, ref InnerClient innerAtual, TipoRespostaAbstract tipoResposta)
        {
            // A KeyNotFoundException is dropped without logging, while any other failure is
            // logged; both paths end in false.
            try
            {
                // A reply is accepted when its command byte matches the one the terminal waits
                // for; TipoLongAck replies are accepted whatever that byte is.
                if (pacote[3] == innerAtual.ComandoEsperado || tipoResposta.GetType() == typeof(TipoLongAck))
                {
                    if (tipoResposta.Processar(pacote, ref innerAtual))
                    {
                        VoltarAoPronto(innerAtual);
                    }
                    // An accepted packet is reported as consumed even when Processar says the
                    // exchange is not finished, so the terminal stays in this state for the
                    // packets that follow.
                    return true;
                }
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
            }
            return false;
        }
    }

    public class Recepcao : EstadoClienteAbstract
    {
        private static Recepcao recebendodados;

        public static Recepcao getInstance()
        {
            if (recebendodados == null)
            {
                recebendodados = new Recepcao();
            }
            return recebendodados;
        }

        /// <summary>
        /// Same ticket test as in Transmissao: byte 3 equal to 0xe6.
        /// </summary>
        public override bool VerificaBilhete(byte[] pacote, InnerClient innerCliente)
        {
            try
            {
                if (pacote[3] == (byte)0xe6)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                Utils.GravarErros(exception);
                return false;
            }
        }

        public override bool ProcessarPacote(byte[] pacote, ref InnerClient innerAtual, TipoRespostaAbstract tipoResposta)
        {
            try
            {
                // Only data replies are reassembled here; any other reply type is processed, puts
                // the terminal back in Pronto as in Transmissao, and is reported as not consumed.
                if (tipoResposta.GetType() == typeof(TipoDados))
                {
                    // A data packet for another command is reported as not consumed and is not
                    // acknowledged.
                    if (pacote[3] != innerAtual.ComandoEsperado)
                    {
                        return false;
                    }
                    if (innerAtual.ComunicacaoIp)
                    {
                        this.ProcessarPacoteComunicacaoInnerIP(pacote, innerAtual);
                        return true;
                    }
                    this.ProcessarPacoteComunicacaoInner(pacote, innerAtual);
                    return true;
                }
                if (tipoResposta.Processar(pacote, ref innerAtual))
                {
                    VoltarAoPronto(innerAtual);
                }
                return false;
            }
            catch (Exception exception1)
            {
                Exception exception = exception1;
                // The failure is logged with the reply type's assembly and then passed on to the
                // caller.
                Utils.GravarErros(new Exception(exception.Message + " Processar Pacote " + tipoResposta.GetType().Assembly));
                throw exception;
            }
        }

        /// <summary>
        /// Appends one data chunk for a terminal addressed by number. The write offset is the
        /// buffer length minus the bytes still expected. With a 100-byte BytesResposta and
        /// TamanhoBytesAReceber starting at 100, a 45-byte packet copies its 40 payload bytes from
        /// offset 5 to index 0 and leaves 60 to receive. The next chunk then lands at index 40.
        /// </summary>
        private void ProcessarPacoteComunicacaoInner(byte[] pacote, InnerClient innerAtual)
        {
            long indexBytesATransferirResposta = 0;
            try
            {
                // Each chunk is answered with response byte 6 before it is stored.
                innerAtual.SendResponse(innerAtual.NumeroInner, pacote[3], 6);
                indexBytesATransferirResposta = innerAtual.BytesResposta.Length - innerAtual.TamanhoBytesAReceber;
                long quantidadeRecebida = pacote.Length - 5;
                // The copy length is capped at the bytes still expected, so a final chunk carrying
                // more than is left does not write past the buffer.
                Array.Copy(pacote, 5, innerAtual.BytesResposta, indexBytesATransferirResposta, (innerAtual.TamanhoBytesAReceber > quantidadeRecebida) ? quantidadeRecebida : innerAtual.TamanhoBytesAReceber);
                // The counter drops by the full chunk size, not by the capped count, so it can go
                // below zero; the check below treats any value at or under zero as complete.
                innerAtual.TamanhoBytesAReceber -= quantidadeRecebida;
                if (innerAtual.TamanhoBytesAReceber <= 0)
                {
                    // When complete, the whole buffer is raised as one data event, then replaced
                    // with an empty array and the terminal set back to Pronto, so the next reply
                    // starts from an empty buffer.
                    Equipamento.getInstanceInnerInterface().RaiseData(Convert.ToInt32(innerAtual.NumeroInner), pacote[3], innerAtual.BytesResposta);
                    innerAtual.BytesResposta = new byte[0];
                    Equipamento.getInstanceInners()[innerAtual.NumeroInner].Estado = Pronto.getInstance();
                }
            }
            catch (Exception exception)
            {
                // The raw packet and the remaining count are logged before the exception is passed
                // on.
                Utils.GravarErros(new Exception(BitConverter.ToString(pacote) + " innerAtual.TamanhoBytesAReceber " + innerAtual.TamanhoBytesAReceber));
                throw exception;
            }
        }

        /// <summary>
        /// Same reassembly as the variant above, but the terminal is keyed by IP address for the
        /// acknowledgement, the data event and the Pronto lookup. Failures here are not logged,
        /// only passed on.
        /// </summary>
        private void ProcessarPacoteComunicacaoInnerIP(byte[] pacote, InnerClient innerAtual)
        {
            long indexBytesATransferirResposta = 0;
            innerAtual.SendResponse(innerAtual.Ip, pacote[3], 6);
            indexBytesATransferirResposta = innerAtual.BytesResposta.Length - innerAtual.TamanhoBytesAReceber;
            long quantidadeRecebida = pacote.Length - 5;
            Array.Copy(pacote, 5, innerAtual.BytesResposta, indexBytesATransferirResposta, (innerAtual.TamanhoBytesAReceber > quantidadeRecebida) ? quantidadeRecebida : innerAtual.TamanhoBytesAReceber);
            innerAtual.TamanhoBytesAReceber -= quantidadeRecebida;
            if (innerAtual.TamanhoBytesAReceber <= 0)
            {
                Equipamento.getInstanceInnerInterfaceIP().RaiseData(innerAtual.Ip, pacote[3], innerAtual.BytesResposta);
                innerAtual.BytesResposta = new byte[0];
                Equipamento.getInstanceInnersIP()[innerAtual.Ip].Estado = Pronto.getInstance();
            }
        }
    }
}
