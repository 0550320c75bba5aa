/*
 * Builds outgoing frames for an inner and appends them to BufferSaida in order. Every frame starts
 * with a two-byte, high-byte-first length that covers the whole frame. A payload of up to 500
 * bytes gets a three-byte header of length and command. A longer payload is split into chunks of
 * up to 500 bytes, each with a nine-byte header. Receive requests are five-byte frames holding the
 * command and the expected reply size, optionally followed by extra bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace Brimeno.Inner.Interface
{
    public class TratadorDeDados
    {
        private Collection bufferSaida = new Collection();
        public Collection BufferSaida
        {
            get { return bufferSaida; }
            set { bufferSaida = value; }
        }

        /// <summary>
        /// A null packet adds nothing. Any error is logged and the whole buffer is cleared,
        /// including frames queued earlier.
        /// </summary>
        public void PreparandoDadosTransmissao(byte comando, byte[] pacote)
        {
            try
            {
                if (pacote != null)
                {
                    // Payloads of 501 bytes or more take the composite path with packet number 0.
                    if (pacote.Length > 500)
                        MontaPacoteCabecalhoComposto(comando, pacote, 0);
                    else
                        MontarPacoteCabecalhoSimples(comando, pacote);
                }
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
                bufferSaida.Limpar();
            }
        }

        /// <summary>
        /// Writes length 5, the command, then the reply size. For example, command 0xfa with size
        /// 16 gives 00 05 FA 00 10.
        /// </summary>
        public void PreparandoDadosRecepcao(byte comando, long tamanhoResposta)
        {
            byte[] pacote = new byte[5];
            try
            {
                Array.Copy(MontarTamanhoPacoteDoisBytes(5), pacote, 2);

                pacote[2] = comando;
                Array.Copy(MontarTamanhoPacoteDoisBytes(tamanhoResposta), 0, pacote, 3, 2);
                bufferSaida.Adicionar(pacote);
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Uses the same layout with pacote appended from byte 5, and the length field includes
        /// those bytes. A null pacote throws at the allocation, before the try, so the exception
        /// reaches the caller.
        /// </summary>
        public void PreparandoDadosRecepcao(byte comando, long tamanhoResposta, byte[] pacote)
        {
            byte[] comandoTratado = new byte[5 + pacote.Length];
            try
            {
                Array.Copy(MontarTamanhoPacoteDoisBytes(comandoTratado.Length), comandoTratado, 2);

                comandoTratado[2] = comando;
                Array.Copy(MontarTamanhoPacoteDoisBytes(tamanhoResposta), 0, comandoTratado, 3, 2);
                Array.Copy(pacote, 0, comandoTratado, 5, pacote.Length);
                bufferSaida.Adicionar(comandoTratado);
            }
            catch (Exception ex)
            {
                Utils.GravarErros(ex);
            }
        }

        /// <summary>
        /// Unlike the other overload, this one does not check for a null pacote. Errors clear the
        /// buffer and are rethrown as a new Exception carrying only the message.
        /// </summary>
        public void PreparandoDadosTransmissao(byte comando, byte[] pacote, byte numeroPacote)
        {
            try
            {
                if (pacote.Length > 500)
                    MontaPacoteCabecalhoComposto(comando, pacote, numeroPacote);
                else
                    MontarPacoteCabecalhoSimples(comando, pacote);
            }
            catch (Exception ex)
            {
                bufferSaida.Limpar();
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Chunk frame layout: bytes 0-1 are the frame length (chunk + 9), byte 2 is 0, byte 3 is
        /// numeroPacote + 1 (the same for every chunk), bytes 4-5 are the chunk's offset, bytes 6-7
        /// are the total length (zero for command 0x88), byte 8 is the command, then the chunk.
        /// Example: 1200 bytes gives chunks of 500, 500 and 200 at offsets 0, 500 and 1000, in
        /// frames of 509, 509 and 209 bytes.
        /// </summary>
        private void MontaPacoteCabecalhoComposto(byte comando, byte[] pacote, byte numeroPacote)
        {
            long numeroIteracao = 0;
            long pacoteWhile = pacote.Length;
            long contadorBytes = 0;

            do
            {
                // The chunk size is the smaller of 500 and the bytes still remaining.
                numeroIteracao = ((pacote.Length - contadorBytes) > 500) ? 500 : pacoteWhile - contadorBytes;
                byte[] pacoteAEnviar;
                int lengthAEnviar = (int)numeroIteracao + 9;
                pacoteAEnviar = new byte[lengthAEnviar];

                byte[] lengthConvertida = MontarTamanhoPacoteDoisBytes(lengthAEnviar);

                Array.Copy(lengthConvertida, pacoteAEnviar, lengthConvertida.Length);

                pacoteAEnviar[2] = 0;
                pacoteAEnviar[3] = (byte)(numeroPacote + 1);

                if (comando == 0x88)
                {
                    // For 0x88 the offset is cast to ushort and written through
                    // MontarTamanhoPacoteDoisBytes136.
                    byte[] convertidow = MontarTamanhoPacoteDoisBytes136((ushort)contadorBytes);
                    Array.Copy(convertidow, 0, pacoteAEnviar, 4, convertidow.Length);
                    pacoteAEnviar[6] = 0x00;
                    pacoteAEnviar[7] = 0x00;
                }
                else
                {
                    lengthConvertida = MontarTamanhoPacoteDoisBytes(contadorBytes);
                    Array.Copy(lengthConvertida, 0, pacoteAEnviar, 4, lengthConvertida.Length);
                    // Only the low 16 bits of the total length fit in this field.
                    lengthConvertida = MontarTamanhoPacoteDoisBytes(pacoteWhile);
                    Array.Copy(lengthConvertida, 0, pacoteAEnviar, 6, lengthConvertida.Length);
                }
                pacoteAEnviar[8] = comando;
                Array.Copy(pacote, contadorBytes, pacoteAEnviar, 9, numeroIteracao);

                contadorBytes = contadorBytes + numeroIteracao;
                bufferSaida.Adicionar(pacoteAEnviar);

            } while (pacoteWhile > contadorBytes);
        }

        /// <summary>
        /// The frame is 3 + payload bytes: length, command, then the payload. An empty payload
        /// gives the three-byte frame 00 03 followed by the command.
        /// </summary>
        private void MontarPacoteCabecalhoSimples(byte comando, byte[] pacote)
        {
            Int32 length = 3 + pacote.Length;
            byte[] pacoteAEnviar = new byte[length];
            byte[] tamanho = MontarTamanhoPacoteDoisBytes(length);
            Array.Copy(tamanho, pacoteAEnviar, tamanho.Length);
            pacoteAEnviar[2] = comando;
            if (pacote.Length > 0)
                Array.Copy(pacote, 0, pacoteAEnviar, 3, length - 3);
            bufferSaida.Adicionar(pacoteAEnviar);
        }

        /// <summary>
        /// Writes the value as two bytes, high byte first; for 300 it gives 1 and 0x2C.
        /// </summary>
        private byte[] MontarTamanhoPacoteDoisBytes(Int64 tamanho)
        {
            byte[] cabecalhoTamanho = new byte[2];
            try
            {
                cabecalhoTamanho[1] = (byte)(tamanho & 0xFF);
                // Masking with 0xFF00 keeps only bits 8 to 15, so 70000 (0x11170) is written as
                // 0x11 0x70.
                tamanho = (tamanho & 0x0FF00) / 0x100;

                cabecalhoTamanho[0] = (tamanho >= 0) ? (byte)tamanho : (byte)(tamanho + 256);
                return cabecalhoTamanho;
            }
            finally
            {
                cabecalhoTamanho = null;

            }

        }

        /// <summary>
        /// Reverses BitConverter's bytes, which puts the high byte first on a little-endian
        /// machine; for example, 500 becomes 01 F4.
        /// </summary>
        private byte[] MontarTamanhoPacoteDoisBytes136(ushort tamanho)
        {
            byte[] tamanhos = new byte[2];
            try
            {
                tamanhos = BitConverter.GetBytes(tamanho);
                Array.Reverse(tamanhos);
                return tamanhos;
            }
            finally
            {
                tamanhos = null;
            }
        }
    }
}
