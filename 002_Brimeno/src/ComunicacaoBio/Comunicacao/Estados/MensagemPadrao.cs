/*
 * Sends the inner's default display message as command 104 with a 33-byte payload: 32 text bytes
 * and a final 0x02. It then moves the inner to Espera, followed by its EstadoSubsequente.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class MensagemPadrao : EstadoInner
    {
        private static MensagemPadrao instance = null;

        public static MensagemPadrao getInstance()
        {
            if (instance == null)
            {
                instance = new MensagemPadrao();
            }

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            byte COMANDO_MENSAGEM_PADRAO = 104;
            byte[] pacote = new byte[33];

            // Bytes 0 to 31 take the text.
            MontarMensagem(inner.MensagemPadrao, 0, 31, ref pacote);
            
   
            // The next states are set before the send, so they are already in place when
            // ValidarRetorno runs.
            pacote[32] = 0x02;
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = inner.EstadoSubsequente;
            ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, COMANDO_MENSAGEM_PADRAO, pacote, 0x00), inner, this);
        }

        private void MontarMensagem(string mensagem, int inicio, int fim, ref byte[] msg)
        {

            // Messages shorter than 17 characters get 0xFE at byte 0 and spaces after it, and the
            // text starts at byte 16. "OLA" gives 0xFE, fifteen spaces, "OLA" at 16 to 18, and
            // spaces up to 31.
            if (mensagem.Length < 17)
            {
                msg[inicio] = 0xFE;//adiciona 16 espaços antes da msg caso ela seja muito curta
                for (int i = inicio + 1; i <= 16; i++)
                {
                    msg[i] = 0x20;
                }
                inicio += 16;
            }
            char[] msgc = mensagem.ToString().ToCharArray();
            int k = 0;
            // Text fills up to fim and is padded with spaces; characters past fim are dropped, and
            // a char above 255 makes Convert.ToByte throw.
            for (int i = inicio; i <= fim; i++)
            {
                msg[i] = Convert.ToByte((msgc.Length > k) ? msgc[k] : 0x20);
                k++;
            }
        }
    }
}
