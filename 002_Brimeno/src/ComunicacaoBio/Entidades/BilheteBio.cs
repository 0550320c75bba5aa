using System;

namespace Brimeno.ComunicacaoBio.Entidades
{
    /// <summary>
    /// Reply to a biometric ticket request, with the response code, the raw return bytes and the
    /// request number.
    /// </summary>
    public class BilheteBio
    {
        private byte resposta;
        /// <summary>
        /// Starts as a 19-byte buffer (a 22-byte ticket after its 3 header bytes), but the setter
        /// can replace it with an array of any length or null.
        /// </summary>
        private Byte[] retorno = new Byte[19];
        private int requisicao;

        public byte Resposta
        {
            get
            {
                return resposta;
            }
            set
            {
                resposta = value;
            }
        }

        public Byte[] Retorno
        {
            get
            {
                return retorno;
            }
            set
            {
                retorno = value;
            }
        }

        public int Requisicao
        {
            get
            {
                return requisicao;
            }
            set
            {
                requisicao = value;
            }
        }
    }
}
